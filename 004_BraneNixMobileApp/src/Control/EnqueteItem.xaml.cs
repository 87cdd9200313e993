/*
 * Displays one questionnaire item and keeps its answer as a single string. The kind of input is
 * chosen by the bound Section's Type: 0–3 are text-like inputs, 4 is date plus time, 5 is date, 9
 * is time, 6 is a radio group, 7 is a picker and 8 is a set of checkboxes. Setting InputSection
 * fills the labels and the matching input from the section's stored answer and options, and then
 * sets AnsText. The event handlers write each user change back into AnsText. After each change
 * they flip RequiredCheck and, for most interactions, InputSelect, so a two-way binding sees a new
 * value every time. The date and time handlers share defdate, deftime, mindate, maxdate, DateText
 * and TimeText with the InputSection setter, so that setter must run before the pickers are
 * opened.
 */
using Prism.Ioc;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnqueteItem : ContentView
    {



        /// <summary>
        /// Two-way string that carries the item's answer out to the binding source. The change
        /// callback writes the new value back through the CLR property; because the value is
        /// unchanged, SetValue raises no second change.
        /// </summary>
        public static readonly BindableProperty AnsTextProperty = BindableProperty.Create(
                    propertyName: "AnsText",
                    returnType: typeof(string),
                    declaringType: typeof(EnqueteItem),
                    defaultValue: "",
                    defaultBindingMode: BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((EnqueteItem)bindable).AnsText = (string)newValue;
                    }
                                      );

        /// <summary>
        /// Used as a change signal, not as a flag: handlers flip it after every answer change, so a
        /// bound listener is notified even when the answer itself is the same.
        /// </summary>
        public static readonly BindableProperty RequiredCheckProperty = BindableProperty.Create(
                    propertyName: "RequiredCheck",
                    returnType: typeof(bool),
                    declaringType: typeof(EnqueteItem),
                    defaultValue: false,
                    defaultBindingMode: BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((EnqueteItem)bindable).RequiredCheck = (bool)newValue;
                    }
                                      );

        /// <summary>
        /// A second toggle signal, flipped when the user starts interacting with an input (tapping
        /// a picker, pressing a radio label, toggling a checkbox or clearing).
        /// </summary>
        public static readonly BindableProperty InputSelectProperty = BindableProperty.Create(
                    propertyName: "InputSelect",
                    returnType: typeof(bool),
                    declaringType: typeof(EnqueteItem),
                    defaultValue: false,
                    defaultBindingMode: BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((EnqueteItem)bindable).InputSelect = (bool)newValue;
                    }
                                   );

        /// <summary>
        /// Command-style property: a binding that pushes true makes the change callback run the
        /// UnfocusCom setter, which drops keyboard focus and then resets the value to false.
        /// </summary>
        public static readonly BindableProperty UnfocusComProperty = BindableProperty.Create(
                    propertyName: "UnfocusCom",
                    returnType: typeof(bool),
                    declaringType: typeof(EnqueteItem),
                    defaultValue: false,
                    defaultBindingMode: BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((EnqueteItem)bindable).UnfocusCom = (bool)newValue;
                    }
                                      );

        /// <summary>
        /// The default Section object is created once and shared by every EnqueteItem that has not
        /// been given its own. The callback routes binding updates into the InputSection setter,
        /// which builds the visible input.
        /// </summary>
        public static readonly BindableProperty InputSectionProperty = BindableProperty.Create(
           propertyName: "InputSection",
           returnType: typeof(BraneNix.Lib.Client.Model.RequestExtentionScheme.Section),
           declaringType: typeof(EnqueteItem),
           defaultValue: new BraneNix.Lib.Client.Model.RequestExtentionScheme.Section() { Type = 0, Label = "", SelectValue = new System.Collections.Generic.List<string>(), AnswerInput = "" },
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, oldValue, newValue) =>
           {
               ((EnqueteItem)bindable).InputSection = (BraneNix.Lib.Client.Model.RequestExtentionScheme.Section)newValue;
           }
                                       );

        /// <summary>
        /// Only applies font sizes from the platform's font model; no input is made visible until
        /// InputSection is set.
        /// </summary>
        public EnqueteItem()
        {
            InitializeComponent();
            // Stored once and compared case-insensitively against "ios" in the unfocus handlers,
            // where iOS takes the picker value even when NullableDate or NullableTime is null.
            isOS = DeviceUtil.GetPlatform();
            var fonts = new BraneNix.Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            // The font model exposes sizes as strings, so each one goes through double.Parse,
            // which throws if a value is not a number in the current culture.
            var small = double.Parse(fonts.Small);
            var large = double.Parse(fonts.Large);
            var medium = double.Parse(fonts.Medium);
            var caption = double.Parse(fonts.Caption);
            LabelText.FontSize = medium;
            RequiredText.FontSize = small;
            Input_00.FontSize = medium;
            Input_01.FontSize = medium;
            Input_02.FontSize = medium;
            Input_03Value.FontSize = medium;
            Input_03Unit.FontSize = medium;
            Input_04TextDate.FontSize = medium;
            Input_04TextTime.FontSize = medium;
            Input_04Date.FontSize = medium;
            Input_04Time.FontSize = medium;
            // Small is used for the required marker and the clear buttons; every other text takes
            // medium.
            Input_04Clear.FontSize = small;
            Input_05TextDate.FontSize = medium;
            Input_05Date.FontSize = medium;
            Input_05Clear.FontSize = small;
            Input_06SelectLabel1.TextFontSize = medium;
            Input_06SelectLabel2.TextFontSize = medium;
            Input_06SelectLabel3.TextFontSize = medium;
            Input_06SelectLabel4.TextFontSize = medium;
            Input_06SelectLabel5.TextFontSize = medium;
            Input_06SelectLabel6.TextFontSize = medium;
            Input_06SelectLabel7.TextFontSize = medium;
            Input_06Clear.FontSize = small;
            Input_07Picker.FontSize = medium;
            Input_08SelectLabel1.FontSize = medium;
            Input_08SelectLabel2.FontSize = medium;
            Input_08SelectLabel3.FontSize = medium;
            Input_08SelectLabel4.FontSize = medium;
            Input_08SelectLabel5.FontSize = medium;
            Input_08SelectLabel6.FontSize = medium;
            Input_08SelectLabel7.FontSize = medium;
            Input_09TextTime.FontSize = medium;
            Input_09Time.FontSize = medium;
            Input_09Clear.FontSize = small;
        }
        /// <summary>
        /// Picker state shared between the InputSection setter and the tap handlers: defdate is the
        /// date a picker opens on, deftime is the time it opens on, and mindate and maxdate bound
        /// the date pickers. Before any section sets them, the bounds are two years either side of
        /// the moment of construction.
        /// </summary>
        DateTime defdate = DateTime.Now;
        TimeSpan deftime = new TimeSpan(00, 00, 00);
        DateTime mindate = DateTime.Now.AddYears(-2);
        DateTime maxdate = DateTime.Now.AddYears(2);
        /// <summary>
        /// Platform name taken from DeviceUtil in the constructor.
        /// </summary>
        string isOS = "";
        public string InputValueText { get; set; }
        /// <summary>
        /// Halves of the type 4 answer, in the forms "yyyy/MM/dd" and "HH:mm". They are joined into
        /// AnsText whenever either half changes.
        /// </summary>
        public string DateText { get; set; }
        public string TimeText { get; set; }

        /// <summary>
        /// Plain wrapper over the bindable value; assigning it from a handler pushes the answer to
        /// a two-way bound source.
        /// </summary>
        public string AnsText
        {
            get { return (string)GetValue(AnsTextProperty); }
            set { SetValue(AnsTextProperty, value); }
        }



        /// <summary>
        /// Only GetValue/SetValue; the meaning lies in the flipping done by the handlers.
        /// </summary>
        public bool RequiredCheck
        {
            get { return (bool)GetValue(RequiredCheckProperty); }
            set { SetValue(RequiredCheckProperty, value); }
        }



        public bool InputSelect
        {

            get { return (bool)GetValue(InputSelectProperty); }
            set { SetValue(InputSelectProperty, value); }

        }


        /// <summary>
        /// The getter reads the stored value, which the setter always leaves as false.
        /// </summary>
        public bool UnfocusCom
        {

            get { return (bool)GetValue(UnfocusComProperty); }
            set
            {
                // Only types 0–3 have a text input that can hold the keyboard, so for every other
                // type a true value only resets the property.
                if (value)
                {
                    switch (InputSection.Type)
                    {
                        case 0:
                            Input_00.Unfocus();
                            break;
                        case 1:
                            Input_01.Unfocus();
                            break;
                        case 2:
                            Input_02.Unfocus();
                            break;
                        case 3:
                            Input_03Value.Unfocus();
                            break;
                    }


                }
                // Resetting to false lets a later true count as a change again. With two-way
                // binding the false also flows back to the source, and the callback re-entering
                // with false reaches SetValue with an unchanged value, so the chain stops.
                SetValue(UnfocusComProperty, false);
            }

        }

        /// <summary>
        /// The setter builds the whole visible state from a Section: labels, visibility, the
        /// matching input, the picker state for date and time types, and AnsText.
        /// </summary>
        public BraneNix.Lib.Client.Model.RequestExtentionScheme.Section InputSection
        {

            get { return (BraneNix.Lib.Client.Model.RequestExtentionScheme.Section)GetValue(InputSectionProperty); }
            set
            {


                // Stored first so that handlers which later read InputSection.SelectValue (types 6
                // and 7) index the same list that the inputs were built from.
                SetValue(InputSectionProperty, value);

                // Label, sub-label and notice are filled only for types 0 through 9; each is
                // hidden when its text is null or empty so it takes no space.
                if (value.Type >= 0 && value.Type < 10)
                {
                    if (string.IsNullOrEmpty(value.Label))
                    {
                        this.LabelText.Text = string.Empty;
                        this.LabelText.IsVisible = false;
                    }
                    else
                    {
                        this.LabelText.Text = value.Label;
                        this.LabelText.IsVisible = true;
                    }

                    if (string.IsNullOrEmpty(value.SubLabel))
                    {
                        this.SubLabelText.Text = string.Empty;
                        this.SubLabelText.IsVisible = false;
                    }
                    else
                    {
                        this.SubLabelText.Text = value.SubLabel;
                        this.SubLabelText.IsVisible = true;
                    }

                    if (string.IsNullOrEmpty(value.NoticeLabel))
                    {
                        this.NoticeLabelText.Text = string.Empty;
                        this.NoticeLabelText.IsVisible = false;
                    }
                    else
                    {
                        this.NoticeLabelText.Text = value.NoticeLabel;
                        this.NoticeLabelText.IsVisible = true;
                    }
                }

                // Base is the whole item; a disabled section hides the item entirely rather than
                // greying it out.
                this.RequiredText.IsVisible = value.Required;
                this.Base.IsVisible = !value.Disabled;
                if (value.SelectValue != null)
                {
                    value.SelectValue.ForEach(item =>
                    {
                        if (item == null)
                        {
                            item = "";
                        }

                    });
                }

                // A null answer becomes "", so the Trim and Split calls further down cannot hit a
                // null string.
                if (string.IsNullOrEmpty(value.AnswerInput))
                {
                    value.AnswerInput = "";
                }

                var dateinput = "";
                var tempDate = DateTime.Now;

                // Each case makes only its own input visible and hides none. It then derives
                // AnsText from AnswerInput in that type's canonical form.
                switch (value.Type)
                {
                    // MaxLength comes from the section; the stored answer is shown unchanged and
                    // echoed into AnsText.
                    case 0:
                        Input_00.IsVisible = true;
                        Input_00.MaxLength = value.MaxLength;
                        Input_00.Text = value.AnswerInput;
                        AnsText = value.AnswerInput;
                        break;
                    case 1:
                        Input_01.IsVisible = true;
                        Input_01.Text = value.AnswerInput;
                        AnsText = value.AnswerInput;
                        break;
                    case 2:
                        Input_02.IsVisible = true;
                        Input_02.Text = value.AnswerInput;
                        AnsText = value.AnswerInput;
                        break;
                    // Numeric-with-unit input: the unit label comes from the section, and the
                    // answer is trimmed before it is shown and before it goes into AnsText.
                    case 3:
                        Input_03.IsVisible = true;
                        Input_03Unit.Text = value.Unit;
                        Input_03Value.MaxLength = value.MaxLength;
                        Input_03Value.Text = value.AnswerInput.Trim();
                        AnsText = value.AnswerInput.Trim();
                        break;
                    // Date plus time. SelectValue slots are [0] the default date, [1] a default
                    // time, [2] the minimum date and [3] the maximum date; any missing slot keeps
                    // the defaults set just below.
                    case 4:
                        Input_04.IsVisible = true;
                        // Reset so that bounds from a section set earlier do not carry over into
                        // this one.
                        defdate = DateTime.Now;
                        mindate = DateTime.Now.AddYears(-2);
                        maxdate = DateTime.Now.AddYears(2);
                        if (value.SelectValue != null)
                        {
                            // TryParse stores DateTime.MinValue in its out argument on failure, so
                            // each failed parse must restore the fallback value explicitly.
                            if (value.SelectValue.Count > 0 && !DateTime.TryParse(value.SelectValue[0], out defdate))
                            {
                                defdate = DateTime.Now;
                            }
                            TimeSpan selectTime;
                            if (value.SelectValue.Count > 1 && !TimeSpan.TryParse(value.SelectValue[1], out selectTime))
                            {
                                selectTime = new TimeSpan(00, 00, 00);
                            }
                            if (value.SelectValue.Count > 2 && !DateTime.TryParse(value.SelectValue[2], out mindate))
                            {
                                mindate = DateTime.Now.AddYears(-2);
                            }
                            if (value.SelectValue.Count > 3 && !DateTime.TryParse(value.SelectValue[3], out maxdate))
                            {
                                maxdate = DateTime.Now.AddYears(2);
                            }

                        }

                        // If AnswerInput is empty, DateText and TimeText are not touched here and
                        // keep whatever they held, and AnsText below is built from them.
                        if (!string.IsNullOrEmpty(value.AnswerInput))
                        {
                            dateinput = value.AnswerInput.Trim();
                            // The answer's shape picks the parse: no space means either a date
                            // alone (three '/'-separated parts) or a time alone (two or more
                            // ':'-separated parts); a space means date and time together.
                            if (dateinput.Split(' ').Length == 1)
                            {
                                if (dateinput.Split('/').Length == 3)
                                {
                                    if (DateTime.TryParse(dateinput, out tempDate))
                                    {
                                        // The time of day is dropped so the date picker opens on a
                                        // midnight value, and DateText takes the canonical
                                        // "yyyy/MM/dd" form.
                                        defdate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day);

                                        DateText = tempDate.ToString("yyyy/MM/dd");
                                        Input_04TextDate.Text = tempDate.ToString("yyyy年MM月dd日");
                                    }
                                    else
                                    {
                                        DateText = "";
                                        Input_04TextDate.Text = "";
                                        Input_04TextTime.Text = "";
                                    }
                                }
                                else if (dateinput.Split(':').Length >= 2)
                                {
                                    TimeSpan tempTime;
                                    // A time-only answer such as "9:5" parses to 9 hours 5
                                    // minutes, giving TimeText "09:05"; the displayed date text is
                                    // cleared.
                                    if (TimeSpan.TryParse(dateinput, out tempTime))
                                    {
                                        TimeText = tempTime.Hours.ToString("00") + ":" + tempTime.Minutes.ToString("00");
                                        Input_04TextDate.Text = "";
                                        Input_04TextTime.Text = tempTime.Hours.ToString("00") + "時" + tempTime.Minutes.ToString("00") + "分";
                                    }
                                    else
                                    {
                                        TimeText = "";
                                        Input_04TextDate.Text = "";
                                        Input_04TextTime.Text = "";
                                    }
                                }

                            }
                            else if (dateinput.Split(' ').Length >= 2)
                            {
                                // A combined answer fills both halves; the parsed hour and minute
                                // also become deftime, so the time picker opens on them.
                                if (DateTime.TryParse(dateinput, out tempDate))
                                {
                                    defdate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day);
                                    deftime = new TimeSpan(tempDate.Hour, tempDate.Minute, 00);
                                    DateText = tempDate.ToString("yyyy/MM/dd");
                                    TimeText = tempDate.ToString("HH:mm");
                                    Input_04TextDate.Text = tempDate.ToString("yyyy年MM月dd日");
                                    Input_04TextTime.Text = tempDate.ToString("HH時mm分");
                                }
                            }
                            else
                            {
                                DateText = "";
                                TimeText = "";
                                Input_04TextDate.Text = "";
                                Input_04TextTime.Text = "";
                            }
                        }


                        // Joins the halves into AnsText: both empty gives "", one empty gives the
                        // other alone (DateText "" and TimeText "09:30" give "09:30"), and both
                        // present are joined with one space.
                        if (string.IsNullOrEmpty(DateText) && string.IsNullOrEmpty(TimeText))
                        {
                            AnsText = "";
                        }
                        else if (string.IsNullOrEmpty(TimeText))
                        {
                            AnsText = DateText;
                        }
                        else if (string.IsNullOrEmpty(DateText))
                        {
                            AnsText = TimeText;
                        }
                        else
                        {
                            AnsText = DateText + " " + TimeText;
                        }





                        break;
                    // Date only. SelectValue slots are [0] the default date, [1] the minimum and
                    // [2] the maximum, each falling back as in type 4.
                    case 5:
                        Input_05.IsVisible = true;
                        defdate = DateTime.Now;
                        mindate = DateTime.Now.AddYears(-2);
                        maxdate = DateTime.Now.AddYears(2);
                        if (value.SelectValue != null)
                        {
                            if (value.SelectValue.Count > 0 && !DateTime.TryParse(value.SelectValue[0], out defdate))
                            {
                                defdate = DateTime.Now;
                            }
                            if (value.SelectValue.Count > 1 && !DateTime.TryParse(value.SelectValue[1], out mindate))
                            {
                                mindate = DateTime.Now.AddYears(-2);
                            }
                            if (value.SelectValue.Count > 2 && !DateTime.TryParse(value.SelectValue[2], out maxdate))
                            {
                                maxdate = DateTime.Now.AddYears(2);
                            }
                        }

                        // Any answer that DateTime.TryParse accepts is normalised to "yyyy/MM/dd";
                        // an answer it rejects leaves both AnsText and the shown date empty.
                        dateinput = value.AnswerInput.Trim();
                        if (DateTime.TryParse(dateinput, out tempDate))
                        {
                            defdate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day);
                            AnsText = tempDate.ToString("yyyy/MM/dd");
                            Input_05TextDate.Text = tempDate.ToString("yyyy年MM月dd日");
                        }
                        else
                        {
                            AnsText = "";
                            Input_05TextDate.Text = "";
                        }
                        break;
                    // Time only. SelectValue[0] may give a default date; only hour and minute of
                    // the stored answer are kept.
                    case 9:
                        Input_09.IsVisible = true;
                        defdate = DateTime.Now;
                        if (value.SelectValue != null)
                        {
                            if (value.SelectValue.Count > 0 && !DateTime.TryParse(value.SelectValue[0], out defdate))
                            {
                                defdate = DateTime.Now.AddYears(2);
                            }
                        }

                        dateinput = value.AnswerInput.Trim();
                        if (DateTime.TryParse(dateinput, out tempDate))
                        {
                            // The date part is fixed to one constant day so that only the answer's
                            // hour and minute are carried.
                            defdate = new DateTime(2000, 01, 01, tempDate.Hour, tempDate.Minute, 00);

                            // An answer such as "9:30" parses as that time today and becomes
                            // AnsText "09:30".
                            AnsText = tempDate.ToString("HH:mm");
                            Input_09TextTime.Text = tempDate.ToString("HH時mm分");
                        }
                        else
                        {
                            AnsText = "";
                            Input_09TextTime.Text = "";
                        }
                        break;
                    // Radio choice; at most seven labels exist, so options beyond the seventh are
                    // not shown.
                    case 6:
                        Input_06.IsVisible = true;
                        if (value.SelectValue != null)
                        {
                            // count is the 1-based position of the option, mapped to the label of
                            // the same number; once it passes 7 the switch matches nothing.
                            var count = 1;
                            value.SelectValue.ForEach(item =>
                            {
                                switch (count)
                                {
                                    case 1:
                                        Input_06SelectLabel1.Text = item;
                                        Input_06SelectLabel1.IsVisible = true;
                                        break;
                                    case 2:
                                        Input_06SelectLabel2.Text = item;
                                        Input_06SelectLabel2.IsVisible = true;
                                        break;
                                    case 3:
                                        Input_06SelectLabel3.Text = item;
                                        Input_06SelectLabel3.IsVisible = true;
                                        break;
                                    case 4:
                                        Input_06SelectLabel4.Text = item;
                                        Input_06SelectLabel4.IsVisible = true;
                                        break;
                                    case 5:
                                        Input_06SelectLabel5.Text = item;
                                        Input_06SelectLabel5.IsVisible = true;
                                        break;
                                    case 6:
                                        Input_06SelectLabel6.Text = item;
                                        Input_06SelectLabel6.IsVisible = true;
                                        break;
                                    case 7:
                                        Input_06SelectLabel7.Text = item;
                                        Input_06SelectLabel7.IsVisible = true;
                                        break;
                                }
                                count++;
                            });
                        }
                        if (string.IsNullOrEmpty(value.AnswerInput))
                        {
                            AnsText = "";
                            Input_06Radio.SelectedItem = "";
                        }
                        else
                        {
                            AnsText = value.AnswerInput;
                            // The selected index is the answer's position in SelectValue. For
                            // options A, B and C with answer "B" it is 1; an answer not in the
                            // list gives -1.
                            Input_06Radio.SelectedIndex = value.SelectValue.IndexOf(AnsText);
                        }

                        break;
                    // The picker is bound directly to the section's SelectValue list, so picker
                    // indexes and SelectValue indexes line up in the selection handler.
                    case 7:
                        Input_07.IsVisible = true;
                        if (value.SelectValue != null)
                        {
                            Input_07Picker.ItemsSource = value.SelectValue;
                        }
                        if (string.IsNullOrEmpty(value.AnswerInput))
                        {
                            AnsText = "";
                            Input_07Picker.SelectedItem = "";
                        }
                        else
                        {
                            AnsText = value.AnswerInput;

                            // A stored answer is selected only if it matches a picker item
                            // exactly; otherwise the picker stays unselected while AnsText still
                            // holds the answer.
                            var findindex = Input_07Picker.ItemsSource.IndexOf(value.AnswerInput);
                            if (findindex >= 0)
                            {
                                Input_07Picker.SelectedItem = Input_07Picker.ItemsSource[findindex];
                            }

                        }
                        break;
                    // Multi-select answers are stored as option texts joined by commas.
                    case 8:
                        AnsText = "";
                        var chekbox = new System.Collections.Generic.List<string>();
                        if (!string.IsNullOrEmpty(value.AnswerInput))
                        {
                            try
                            {
                                // For options A, B and C with answer "A,C", the parts are A and C,
                                // so boxes 1 and 3 are checked and box 2 is left as it was.
                                chekbox = value.AnswerInput.Split(',').ToList();
                            }
                            catch
                            {
                                value.AnswerInput = "";
                            }
                            AnsText = value.AnswerInput;
                        }
                        // Up to seven rows exist; row i is shown and labelled only when
                        // SelectValue has at least i entries.
                        if (value.SelectValue != null)
                        {
                            if (value.SelectValue.Count > 0)
                            {
                                Input_08SelectLabel1.Text = value.SelectValue[0];
                                Input_08Check1.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[0]) >= 0)
                                {
                                    Input_08CheckBox1.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 1)
                            {
                                Input_08SelectLabel2.Text = value.SelectValue[1];
                                Input_08Check2.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[1]) >= 0)
                                {
                                    Input_08CheckBox2.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 2)
                            {
                                Input_08SelectLabel3.Text = value.SelectValue[2];
                                Input_08Check3.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[2]) >= 0)
                                {
                                    Input_08CheckBox3.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 3)
                            {
                                Input_08SelectLabel4.Text = value.SelectValue[3];
                                Input_08Check4.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[3]) >= 0)
                                {
                                    Input_08CheckBox4.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 4)
                            {
                                Input_08SelectLabel5.Text = value.SelectValue[4];
                                Input_08Check5.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[4]) >= 0)
                                {
                                    Input_08CheckBox5.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 5)
                            {
                                Input_08SelectLabel6.Text = value.SelectValue[5];
                                Input_08Check6.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[5]) >= 0)
                                {
                                    Input_08CheckBox6.IsChecked = true;
                                }
                            }
                            if (value.SelectValue.Count > 6)
                            {
                                Input_08SelectLabel7.Text = value.SelectValue[6];
                                Input_08Check7.IsVisible = true;
                                if (chekbox.IndexOf(value.SelectValue[6]) >= 0)
                                {
                                    Input_08CheckBox7.IsChecked = true;
                                }
                            }
                        }
                        break;
                }
            }

        }
        /// <summary>
        /// Opens the date picker of type 4 on the current date half, or on today when DateText is
        /// empty or does not parse.
        /// </summary>
        private void Input_04Date_Tapped(object sender, EventArgs e)
        {
            InputSelect = !InputSelect;
            defdate = DateTime.Now;
            var tempdate = DateTime.Now;
            if (!string.IsNullOrEmpty(DateText) && DateTime.TryParse(DateText, out tempdate))
            {
                defdate = new DateTime(tempdate.Year, tempdate.Month, tempdate.Day);
            }
            // The range from the section is applied before Date is set, so the opening date is
            // placed within the section's bounds.
            Input_04Date.MaximumDate = maxdate;
            Input_04Date.MinimumDate = mindate;
            Input_04Date.Date = defdate;
            // Clearing NullableDate here lets the unfocus handler treat a non-null value as a date
            // the user actually confirmed.
            Input_04Date.NullableDate = null;

            // Focus opens the platform picker; the result is collected in the matching Unfocused
            // handler.
            Input_04Date.Focus();
        }
        /// <summary>
        /// Opens the time picker of type 4. The time is taken from AnsText, so for an AnsText of
        /// "09:30" deftime becomes 09:30. If AnsText does not parse, deftime keeps its previous
        /// value.
        /// </summary>
        private void Input_04Time_Tapped(object sender, EventArgs e)
        {
            InputSelect = !InputSelect;
            var tempdate = DateTime.Now;
            if (!string.IsNullOrEmpty(AnsText) && DateTime.TryParse(AnsText, out tempdate))
            {
                deftime = new TimeSpan(tempdate.Hour, tempdate.Minute, 00);
            }
            Input_04Time.Time = deftime;
            Input_04Time.NullableTime = null;


            Input_04Time.Focus();
        }

        /// <summary>
        /// Takes the chosen date when the picker reports one, or always on iOS, then rebuilds
        /// AnsText from both halves by the same rules the setter uses.
        /// </summary>
        private void Input_04Date_Unfocused(object sender, FocusEventArgs e)
        {
            if (((ExtendedDatePicker)sender).NullableDate != null || isOS.ToLower() == "ios")
            {
                DateText = ((ExtendedDatePicker)sender).Date.ToString("yyyy/MM/dd");
                Input_04TextDate.Text = ((ExtendedDatePicker)sender).Date.ToString("yyyy年MM月dd日");
            }

            if (string.IsNullOrEmpty(DateText) && string.IsNullOrEmpty(TimeText))
            {
                AnsText = "";
            }
            else if (string.IsNullOrEmpty(TimeText))
            {
                AnsText = DateText;
            }
            else if (string.IsNullOrEmpty(DateText))
            {
                AnsText = TimeText;
            }
            else
            {
                AnsText = DateText + " " + TimeText;
            }
            // Flipped even when no date was chosen, so every closing of the picker signals the
            // listener.
            RequiredCheck = !RequiredCheck;
        }


        /// <summary>
        /// Time counterpart of Input_04Date_Unfocused; only TimeText and its display change before
        /// AnsText is rebuilt.
        /// </summary>
        private void Input_04Time_Unfocused(object sender, FocusEventArgs e)
        {
            if (((ExtendedTimePicker)sender).NullableTime != null || isOS.ToLower() == "ios")
            {

                // For a TimeSpan, "hh" is the hour of the day from 00 to 23, so 14:05 shows as 14
                // followed by 05 in the display form and TimeText becomes "14:05".
                Input_04TextTime.Text = ((ExtendedTimePicker)sender).Time.ToString("hh\\時mm\\分");
                TimeText = ((ExtendedTimePicker)sender).Time.ToString("hh\\:mm");
            }

            if (string.IsNullOrEmpty(DateText) && string.IsNullOrEmpty(TimeText))
            {
                AnsText = "";
            }
            else if (string.IsNullOrEmpty(TimeText))
            {
                AnsText = DateText;
            }
            else if (string.IsNullOrEmpty(DateText))
            {
                AnsText = TimeText;
            }
            else
            {
                AnsText = DateText + " " + TimeText;
            }
            RequiredCheck = !RequiredCheck;

        }

        /// <summary>
        /// Empties both halves, the display texts and both pickers, and restores the default
        /// opening date and time, then signals both listeners.
        /// </summary>
        private void Input_04Clear_Clicked(object sender, EventArgs e)
        {
            defdate = DateTime.Now;
            deftime = new TimeSpan(00, 00, 00);
            AnsText = "";
            Input_04TextDate.Text = "";
            Input_04TextTime.Text = "";
            DateText = "";
            TimeText = "";
            Input_04Date.NullableDate = null;
            Input_04Time.NullableTime = null;
            InputSelect = !InputSelect;
            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// Opens the type 5 date picker on the date in AnsText. If AnsText does not parse, defdate
        /// keeps the value the setter or an earlier clear left.
        /// </summary>
        private void Input_05Date_Tapped(object sender, EventArgs e)
        {
            InputSelect = !InputSelect;
            var tempdate = DateTime.Now;
            if (!string.IsNullOrEmpty(AnsText) && DateTime.TryParse(AnsText, out tempdate))
            {
                defdate = new DateTime(tempdate.Year, tempdate.Month, tempdate.Day);
            }

            Input_05Date.MaximumDate = maxdate;
            Input_05Date.MinimumDate = mindate;
            Input_05Date.Date = defdate;
            Input_05Date.NullableDate = null;

            Input_05Date.Focus();
        }

        /// <summary>
        /// Writes the chosen date straight into AnsText as "yyyy/MM/dd", since type 5 has no time
        /// half to combine.
        /// </summary>
        private void Input_05Date_Unfocused(object sender, FocusEventArgs e)
        {
            if (((ExtendedDatePicker)sender).NullableDate != null || isOS.ToLower() == "ios")
            {
                AnsText = ((ExtendedDatePicker)sender).Date.ToString("yyyy/MM/dd");
                Input_05TextDate.Text = ((ExtendedDatePicker)sender).Date.ToString("yyyy年MM月dd日");
            }

            RequiredCheck = !RequiredCheck;
        }

        /// <summary>
        /// Resets type 5 to no answer. deftime is reset as well, although only the time handlers
        /// read it.
        /// </summary>
        private void Input_05Clear_Clicked(object sender, EventArgs e)
        {
            defdate = DateTime.Now;
            deftime = new TimeSpan(00, 00, 00);
            AnsText = "";
            Input_05TextDate.Text = "";
            Input_05Date.NullableDate = null;
            InputSelect = !InputSelect;
            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// Opens the type 9 time picker on the hour and minute parsed from AnsText, falling back to
        /// the previous deftime.
        /// </summary>
        private void Input_09Time_Tapped(object sender, EventArgs e)
        {
            InputSelect = !InputSelect;
            var tempdate = DateTime.Now;
            if (!string.IsNullOrEmpty(AnsText) && DateTime.TryParse(AnsText, out tempdate))
            {
                deftime = new TimeSpan(tempdate.Hour, tempdate.Minute, 00);
            }
            Input_09Time.NullableTime = null;
            Input_09Time.Time = deftime;
            Input_09Time.Focus();
        }

        /// <summary>
        /// A chosen time becomes AnsText in "hh\\:mm" form, so 7 hours 5 minutes gives "07:05".
        /// </summary>
        private void Input_09Time_Unfocused(object sender, FocusEventArgs e)
        {
            if (((ExtendedTimePicker)sender).NullableTime != null || isOS.ToLower() == "ios")
            {
                AnsText = ((ExtendedTimePicker)sender).Time.ToString("hh\\:mm");
                Input_09TextTime.Text = ((ExtendedTimePicker)sender).Time.ToString("hh\\時mm\\分");
            }

            RequiredCheck = !RequiredCheck;
        }

        /// <summary>
        /// Resets type 9 to no answer and clears the picker's nullable time.
        /// </summary>
        private void Input_09Clear_Clicked(object sender, EventArgs e)
        {
            defdate = DateTime.Now;
            deftime = new TimeSpan(00, 00, 00);
            AnsText = "";
            Input_09TextTime.Text = "";
            Input_09Time.NullableTime = null;
            InputSelect = !InputSelect;
            RequiredCheck = !RequiredCheck;
        }

        /// <summary>
        /// Fires before one of the listed properties of a radio label changes, so InputSelect flips
        /// as soon as the user starts pressing, not only once the selection is made.
        /// </summary>
        private void Input_06SelectLabel_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {

            if (e.PropertyName == "IsPressed" || e.PropertyName == "IsChecked" || e.PropertyName == "IsTabStop")
            {
                InputSelect = !InputSelect;
            }
        }
        /// <summary>
        /// Maps the selected radio index back to its option text. This relies on label N showing
        /// SelectValue[N-1], as set up in type 6; an index of -1 clears the answer.
        /// </summary>
        private void Input_06Radio_SelectedItemChanged(object sender, EventArgs e)
        {
            var index = ((Plugin.InputKit.Shared.Controls.RadioButtonGroupView)sender).SelectedIndex;
            if (index >= 0)
            {
                AnsText = InputSection.SelectValue[index];
            }
            else
            {
                AnsText = "";
            }

            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// Setting SelectedIndex to -1 removes the radio selection; AnsText is cleared here as
        /// well, so the answer is empty whatever the group raises.
        /// </summary>
        private void Input_06Clear_Clicked(object sender, EventArgs e)
        {
            Input_06Radio.SelectedIndex = -1;
            AnsText = "";
            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// Shared by the Entry-based text inputs; the answer is taken only when focus leaves the
        /// field, not on each keystroke.
        /// </summary>
        private void InputText_Unfocused(object sender, FocusEventArgs e)
        {
            AnsText = ((Entry)sender).Text;
            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// Multi-line counterpart of InputText_Unfocused, reading from an Editor.
        /// </summary>
        private void Input_02_Unfocused(object sender, FocusEventArgs e)
        {
            AnsText = ((Editor)sender).Text;
            RequiredCheck = !RequiredCheck;
        }
        /// <summary>
        /// The picker's items are SelectValue itself, so the same index gives the option text; -1
        /// means nothing is selected.
        /// </summary>
        private void Input_07Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var index = ((Picker)sender).SelectedIndex;
            if (index >= 0)
            {
                AnsText = InputSection.SelectValue[index];
            }
            else
            {
                AnsText = "";
            }

            RequiredCheck = !RequiredCheck;
        }

        private void Input_07Clear_Clicked(object sender, EventArgs e)
        {
            Input_07Picker.SelectedIndex = -1;
            AnsText = "";
            RequiredCheck = !RequiredCheck;
        }

        /// <summary>
        /// A tap anywhere on the item flips both signals without changing the answer.
        /// </summary>
        private void Base_Tapped(object sender, EventArgs e)
        {
            InputSelect = !InputSelect;
            RequiredCheck = !RequiredCheck;

        }
        /// <summary>
        /// Rebuilds the whole answer from every checkbox row rather than from the box that changed,
        /// so the result always follows row order.
        /// </summary>
        private void Input_08CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            InputSelect = !InputSelect;
            var ans = "";
            Input_08.Children.ToList().ForEach(StaicItem =>
            {
                // Rows are matched by exact runtime type name, so subclasses of StackLayout,
                // CheckBox or Label are skipped.
                if (StaicItem.GetType().Name == "StackLayout")
                {
                    var BoxCheck = false;
                    var BoxLabel = "";
                    ((StackLayout)StaicItem).Children.ToList().ForEach(item =>
                    {
                        if (item.GetType().Name == "CheckBox")
                        {
                            BoxCheck = ((CheckBox)item).IsChecked;
                        }
                        if (item.GetType().Name == "Label")
                        {
                            BoxLabel = ((Label)item).Text;
                        }

                    });
                    // Each row adds its label text when its box is checked: rows A (checked), B
                    // (unchecked) and C (checked) build "A,C,".
                    if (BoxCheck) { ans += BoxLabel + ","; }
                }
            });
            // Drops the trailing comma, turning "A,C," into "A,C"; with no box checked the answer
            // stays "".
            if (ans.Length > 0) { ans = ans.Substring(0, ans.Length - 1); }

            AnsText = ans;
            RequiredCheck = !RequiredCheck;

        }
        /// <summary>
        /// Lets a tap on a row's label area toggle that row's box; sender must be the row
        /// StackLayout itself, found among Input_08's children by Id.
        /// </summary>
        private void Input_08Check_Tapped(object sender, EventArgs e)
        {

            Input_08.Children.ToList().ForEach(StaicItem =>
            {
                if (StaicItem.GetType().Name == "StackLayout")
                {
                    // Flipping IsChecked raises the box's CheckedChanged event, and that path
                    // rebuilds AnsText.
                    if (((StackLayout)sender).Id == ((StackLayout)StaicItem).Id)
                    {
                        ((StackLayout)StaicItem).Children.ToList().ForEach(item =>
                        {
                            if (item.GetType().Name == "CheckBox")
                            {
                                ((CheckBox)item).IsChecked = !((CheckBox)item).IsChecked;
                            }

                        });
                    }
                }
            });

        }

        /// <summary>
        /// Flips InputSelect; the ForEach body is empty, so the loop changes nothing.
        /// </summary>
        private void aaa()
        {
            InputSelect = !InputSelect;

            InputSection.SelectValue.ForEach(Item =>
                                                {
                                                });
        }
    }
}
