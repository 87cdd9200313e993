/*
 * Builds, in code, the cell template for the work diary list on this page. LoadDataTemplate
 * returns a DataTemplate whose factory creates a ViewCell per item. Each cell has a horizontal
 * outer StackLayout, with its background bound through a converter, around a vertical stack of
 * four rows: date with photo and weather icons, trap status with animal, creator, and memo.
 * Converters are looked up by key through GetConverter. Tapping the outer layout runs
 * GoDetailCommand from the binding context of WorkDiaryBlockListView and passes the whole item.
 */
using AiForms.Layouts;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.MobileApp.UIHelper;
using Newtonsoft.Json;
using Plugin.Iconize;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Views
{
    /// <summary>
    /// 設置圖
    /// </summary>
    public partial class SetTrapPreview : ContentPage
    {
        /// <summary>
        /// The page's own Resources are checked first, so a page-level entry shadows an application
        /// entry with the same key. If the key is in neither dictionary, the application indexer
        /// throws. If the stored value is not an IValueConverter, the cast throws.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (IValueConverter)value;
            }
            return (IValueConverter)Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory lambda runs each time the list creates a cell, so every cell gets its own
        /// views and bindings. GetConverter is therefore called at cell creation, and the resource
        /// keys must be present by then, not just when this method runs.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                var selectedItemCommand = new Binding
                {
                    Converter = GetConverter("TrapLinkColor"),
                    Path = "WorkDiaryItem"
                };

                // Source is the list view itself, so the command is resolved from the list's
                // BindingContext rather than from the cell, whose context is the item.
                // WorkDiaryBlockListView is read each time the factory runs.
                var goDetailCommand = new Binding
                {
                    Source = WorkDiaryBlockListView,
                    Path = "BindingContext.GoDetailCommand"
                };

                // Path "." hands the cell's entire binding context to the command as its
                // parameter.
                var goDetailCommandParameter = new Binding
                {
                    Path = "."
                };

                //外框
                var sl = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                sl.SetBinding(StackLayout.BackgroundColorProperty, selectedItemCommand);

                //設置命令
                sl.SetValue(AiForms.Effects.AddCommand.OnProperty, true);
                sl.SetBinding(AiForms.Effects.AddCommand.CommandProperty, goDetailCommand);
                sl.SetBinding(AiForms.Effects.AddCommand.CommandParameterProperty, goDetailCommandParameter);

                var row = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 0, 0, 0)
                };

                var topLayoutVertical = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5, 5, 0, 0)
                };

                //ラベル（日付）
                var lblDate = new Label
                {
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    Margin = new Thickness(0, -2, 0, 0)
                };
                // For example, month 4, day 3 at 14:05 renders as "04.03 14:05".
                lblDate.SetBinding(Label.TextProperty, new Binding { StringFormat = "{0:MM.dd HH:mm}", Path = "WorkDiaryItem.EntryDate" });
                // The FontSize converter with parameter "Medium" sets the size. The bound path
                // only supplies a source value, and every label below repeats this pattern with
                // its own path.
                lblDate.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.EntryDate" });

                topLayoutVertical.Children.Add(lblDate);

                //ラベル（写真列表）
                var lblphoto = new IconLabel
                {
                    TextColor = Color.Gray,
                    BackgroundColor = Color.Transparent
                };
                lblphoto.SetBinding(Label.TextProperty, new Binding { Converter = GetConverter("PhotoIcon"), Path = "WorkDiaryItem.PhotoIdList" });
                lblphoto.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.PhotoIdList" });
                lblphoto.SetValue(Label.PaddingProperty, new Thickness(0));
                lblphoto.SetValue(Label.MarginProperty, new Thickness(10, 0, 0, 0));
                // The same PhotoIcon converter, given "IsVisible" as its parameter, decides
                // whether the icon shows. In that mode its result is applied to a boolean
                // property.
                lblphoto.SetBinding(Label.IsVisibleProperty, new Binding { Converter = GetConverter("PhotoIcon"), ConverterParameter = "IsVisible", Path = "WorkDiaryItem.PhotoIdList" });
                topLayoutVertical.Children.Add(lblphoto);

                //ラベル（天気）
                var lblWeather = new IconLabel
                {
                    TextColor = Color.Gray,
                    BackgroundColor = Color.Transparent
                };
                // Unlike the photo icon, the weather icon has no visibility binding and is always
                // laid out.
                lblWeather.SetBinding(Label.TextProperty, new Binding { Converter = GetConverter("WeatherIcon"), Path = "WorkDiaryItem.WeatherType" });
                lblWeather.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.WeatherType" });
                lblWeather.SetValue(Label.PaddingProperty, new Thickness(0));
                lblWeather.SetValue(Label.MarginProperty, new Thickness(10, 0, 0, 0));


                topLayoutVertical.Children.Add(lblWeather);

                //セット前TOP縦
                row.Children.Add(topLayoutVertical);

                // The negative top margin of -6 pulls each lower row up toward the one above. The
                // memo row below adds a bottom margin of 5.
                var trapLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, -6, 0, 0)
                };
                //ラベル（罠ステタイ）
                var lblTrapStatus = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // StringFormat "{0}" is applied to the converter's output, so the converter
                // decides the text and the format just passes it through.
                lblTrapStatus.SetBinding(Label.TextProperty, new Binding { Converter = GetConverter("TarpStatusTypeString"), StringFormat = "{0}", Path = "WorkDiaryItem.TrapStatus" });
                lblTrapStatus.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.TrapStatus" });
                lblTrapStatus.SetValue(Label.FontAttributesProperty, (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                lblTrapStatus.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));

                trapLayout.Children.Add(lblTrapStatus);

                //ラベル（動物）
                var lblAnimalType = new Label();
                // The AnimalType converter receives the whole WorkDiaryItem, so it can combine
                // several fields.
                lblAnimalType.SetBinding(Label.TextProperty, new Binding { Converter = GetConverter("AnimalType"), StringFormat = "{0}", Path = "WorkDiaryItem" });
                lblAnimalType.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem" });
                lblAnimalType.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));

                trapLayout.Children.Add(lblAnimalType);

                //セット前行
                row.Children.Add(trapLayout);

                //作者
                var infoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, -6, 0, 0)
                };
                //ラベル（作者）
                var lblCreaterName = new Label();
                // The prefix label "作成者：" comes from StringFormat.
                lblCreaterName.SetBinding(Label.TextProperty, new Binding { StringFormat = "作成者：{0}", Path = "WorkDiaryItem.CreaterName" });
                lblCreaterName.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.CreaterName" });
                infoLayout.Children.Add(lblCreaterName);

                //セット前行
                row.Children.Add(infoLayout);


                //メモ
                var bottomLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, -6, 0, 5)
                };
                //ラベル（メモ）
                var lblMemo = new Label
                {
                    LineHeight = 0.8
                };
                // The memo text is likewise prefixed through StringFormat. The shortened
                // LineHeight of 0.8 tightens multi-line memos.
                lblMemo.SetBinding(Label.TextProperty, new Binding { StringFormat = "メモ：{0}", Path = "WorkDiaryItem.Memo" });
                lblMemo.SetBinding(Label.FontSizeProperty, new Binding { Converter = GetConverter("FontSize"), ConverterParameter = "Medium", Path = "WorkDiaryItem.Memo" });
                lblMemo.SetValue(Label.MarginProperty, new Thickness(0, 0, 0, 0));


                bottomLayout.Children.Add(lblMemo);

                row.Children.Add(bottomLayout);

                sl.Children.Add(row);

                // ListView templates need a Cell, so the outer layout is wrapped as the ViewCell's
                // View.
                return new ViewCell
                {
                    View = sl
                };
            });

            return dataTemplate;
        }
    }
}
