/*
 * Displays one answer item read-only, driven by the bindable InputSection property. Assigning a
 * section does all the rendering in the property setter: it shows or hides the item and its label,
 * replaces null strings in the section with empty ones, and formats the answer text according to
 * the section's Type. The propertyChanged callback sends binding-driven changes back through that
 * setter, so bound values are rendered the same way as direct assignments. The constructor only
 * applies platform font sizes to the three labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnqueteAnsItem : ContentView
    {
        /// <summary>
        /// The default Section is created once, when the static field is initialized, and every
        /// instance that is never assigned a section reads that same object. The setter's rendering
        /// does not run for this default.
        /// </summary>
        public static readonly BindableProperty InputSectionProperty =
                BindableProperty.Create(
                nameof(InputSection),
                typeof(Lib.Client.Model.RequestExtentionScheme.Section),
                typeof(EnqueteAnsItem),
                new Lib.Client.Model.RequestExtentionScheme.Section()
                {
                    Type = 0,
                    Label = "",
                    SelectValue = new List<string>(),
                    AnswerInput = ""
                },
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (sender, oldValue, newValue) =>
                {
                    // Casting the sender and assigning through the CLR property lets a value that
                    // arrives from a binding run the same rendering code as a direct assignment.
                    var control = ((EnqueteAnsItem)sender);
                    control.InputSection = (Lib.Client.Model.RequestExtentionScheme.Section)newValue;
                });

            public Lib.Client.Model.RequestExtentionScheme.Section InputSection
            {
                get { return ((Lib.Client.Model.RequestExtentionScheme.Section)GetValue(InputSectionProperty)); }
                set
                {
                    // The value is stored before the steps below change it in place, so the
                    // caller's own Section object ends up with empty strings where it had nulls.
                    SetValue(InputSectionProperty, value);
                    // A disabled section hides the whole item, whatever its Type.
                    this.Base.IsVisible = !value.Disabled; // 表示

                    if (string.IsNullOrEmpty(value.Label))
                    {
                        LabelText.Text = string.Empty;
                        LabelText.IsVisible = false;
                    }
                    else
                    {
                        // A non-empty label is wrapped in full-width brackets, e.g. "Name" becomes
                        // "［Name］".
                        LabelText.Text = "［" + value.Label + "］";
                        LabelText.IsVisible = true;
                    }

                    this.Base.IsVisible = !value.Disabled; // 表示
                    // Null entries are replaced in place, so Unit.Text in the numeric case below
                    // never receives null.
                    if (value.SelectValue != null)
                    {
                        // String型のnullをチェック
                        for (int i = 0; i < value.SelectValue.Count; i++)
                        {
                            if (value.SelectValue[i] == null)
                            {
                                value.SelectValue[i] = "";
                            }
                        }
                    }
                    // After this step AnswerInput is never null, so the Trim() calls in the
                    // numeric, date and time cases cannot throw.
                    if (string.IsNullOrEmpty(value.AnswerInput))
                    {
                        // String型のnullをチェック
                        value.AnswerInput = "";
                    }

                    // Type:0 = テキスト がnullの場合は、回答表示をしない
                    // Type:1 = テキストエリア がnullの場合は、回答表示をしない
                    // Type:2 = ハイフン付数値 がnullの場合は、回答表示をしない
                    // Type:3 = 数値 がnullの場合は、回答表示をしない
                    // Type:4 = 日時 がnullの場合は、回答表示をしない
                    // Type:5 = 日付 がnullの場合は、回答表示をしない
                    // Type:6 = チェックボックス がnullの場合は、回答表示をしない
                    // Type:7 = ラジオボタン がnullの場合は、回答表示をしない
                    // Type:8 = スイッチ がnullの場合は、回答表示をしない
                    // Type:9 = 時間 がnullの場合は、回答表示をしない

                    // "/"が含まれているか
                    string strSlashCheck = "";

                    DateTime dateTime = DateTime.Now;
                    // The unit label is reset on every assignment, so a unit from an earlier
                    // numeric section does not stay visible after the Type changes.
                    Unit.IsVisible = false;
                    // The Type codes are listed in the comments above. Any code that none of the
                    // cases handle falls to the default branch, which hides the item.
                    switch (value.Type)
                    {
                        case 0:
                            AnsText.Text = value.AnswerInput;
                            break;
                        case 1:
                            AnsText.Text = value.AnswerInput;
                            break;
                        case 2:
                            AnsText.Text = value.AnswerInput;
                            break;
                        case 3:
                            // For numeric answers the first choice entry is the unit.
                            // The unit is hidden before the switch, so it is shown only when the
                            // list has an entry.
                            if (value.SelectValue != null && value.SelectValue.Count > 0)
                            {
                                Unit.Text = value.SelectValue[0];
                                Unit.IsVisible = true;
                            }
                            AnsText.Text = value.AnswerInput;
                            // A blank or whitespace-only answer hides the unit again, e.g.
                            // SelectValue ["kg"] with answer " " shows neither a number nor "kg".
                            if (string.IsNullOrEmpty(value.AnswerInput.Trim()))
                            {
                                Unit.IsVisible = false;
                            }
                            break;
                        case 4:
                            // The text is cleared first, so input that none of the branches can
                            // parse is shown as blank. The input is routed by shape: with no space
                            // it is treated as a date if it has three slash parts, or as a time if
                            // it has at least two colon parts; with a space it is parsed as a full
                            // date and time.
                            if (!string.IsNullOrEmpty(value.AnswerInput))
                            {
                                AnsText.Text = "";
                                strSlashCheck = value.AnswerInput.Trim();
                                if (strSlashCheck.Split(' ').Length == 1)
                                {
                                    // Example: "2023/4/5" has one space part and three slash
                                    // parts, so it renders as "2023年04月05日". DateTime.TryParse
                                    // follows the current culture.
                                    if (strSlashCheck.Split('/').Length == 3)
                                    {
                                        // 年月日で文字が渡された場合
                                        if (DateTime.TryParse(strSlashCheck, out dateTime))
                                        {
                                            AnsText.Text = dateTime.ToString("yyyy年MM月dd日");
                                            break;
                                        }
                                    }
                                    else if (strSlashCheck.Split(':').Length >= 2)
                                    {
                                        // 時分(ss)で文字が渡された場合
                                        TimeSpan timeSpan;
                                        // Example: "9:05:30" renders as "09時05分". Seconds are
                                        // dropped, and only the hours component is shown.
                                        if (TimeSpan.TryParse(strSlashCheck, out timeSpan))
                                        {
                                            AnsText.Text = timeSpan.Hours.ToString("00") + "時" + timeSpan.Minutes.ToString("00") + "分";
                                            break;
                                        }
                                    }
                                }
                                else if (strSlashCheck.Split(' ').Length >= 2)
                                {
                                    // 年月日　時分で文字が渡された場合
                                    if (DateTime.TryParse(strSlashCheck, out dateTime))
                                    {
                                        // Example: "2023/4/5 13:07" renders as "2023年04月05日
                                        // 13時07分".
                                        AnsText.Text = dateTime.ToString("yyyy年MM月dd日 ");
                                        AnsText.Text += dateTime.ToString("HH時mm分");
                                        break;
                                    }
                                }
                            }
                            break;
                        case 5:
                            // The whole string is parsed as a date. Any time part that parses
                            // along with it is not shown.
                            strSlashCheck = value.AnswerInput.Trim();
                            AnsText.Text = "";
                            if (DateTime.TryParse(strSlashCheck, out dateTime))
                            {
                                AnsText.Text = dateTime.ToString("yyyy年MM月dd日");
                                break;
                            }
                            break;
                        case 9:
                            AnsText.Text = "";
                            // A time-only answer gets a fixed date prefix so DateTime.TryParse can
                            // read it. Only hours and minutes are formatted, so the date never
                            // appears. Example: "7:30" becomes "07時30分".
                            strSlashCheck = "2022/01/01 " + value.AnswerInput.Trim();
                            // 時分で文字が渡された場合
                            if (DateTime.TryParse(strSlashCheck, out dateTime))
                            {
                                AnsText.Text = dateTime.ToString("HH時mm分");
                                break;
                            }
                            break;
                        case 6:
                            AnsText.Text = "";
                            if (!string.IsNullOrEmpty(value.AnswerInput))
                            {
                                AnsText.Text = value.AnswerInput;
                            }
                            break;
                        case 7:
                            AnsText.Text = "";
                            if (!string.IsNullOrEmpty(value.AnswerInput))
                            {
                                AnsText.Text = value.AnswerInput;
                            }
                            break;
                        case 8:
                            AnsText.Text = "";
                            if (!string.IsNullOrEmpty(value.AnswerInput))
                            {
                                try
                                {
                                    // Comma-separated values are put on separate lines. Example:
                                    // "A,B" builds "A\r\nB\r\n", and the Substring then removes
                                    // the final two-character line break to give "A\r\nB".
                                    var AnsData = value.AnswerInput.Split(',').ToList();
                                    string CheckBoxAns = "";
                                    AnsData.ForEach(item =>
                                    {
                                        CheckBoxAns += item + "\r\n";
                                    });
                                    // A non-empty answer always yields at least one "\r\n", so
                                    // this check holds whenever the loop ran.
                                    if (CheckBoxAns.Length >= 2)
                                    {
                                        AnsText.Text = CheckBoxAns.Substring(0, CheckBoxAns.Length - 2);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            break;
                        default:
                            // Unknown Type codes hide the whole item, as if it were disabled.
                            this.Base.IsVisible = false;
                            break;
                    }
                }
            }

        public EnqueteAnsItem()
        {
            InitializeComponent();

            // The font model returns its sizes as strings for the current platform, and
            // double.Parse throws if one of them is not numeric.
            var fontSize = new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            var FontSmall = double.Parse(fontSize.Small);
            var FontLarge = double.Parse(fontSize.Large);
            var FontMedium = double.Parse(fontSize.Medium);
            var FontCaption = double.Parse(fontSize.Caption);

            // 項目名などを表示する用の領域。
            LabelText.FontSize = FontMedium;
            // The medium size is applied to the label, the answer and the unit, so all three share
            // one font size.
            AnsText.FontSize = FontMedium;
            Unit.FontSize = FontMedium;
        }
    }
}
