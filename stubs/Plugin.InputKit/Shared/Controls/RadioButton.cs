// Stand-in for the Plugin.InputKit library: radio buttons and their group; checking a button (or a tap on it) selects it in its group.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class RadioButton : StackLayout
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButton), null);

        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(RadioButton), 14d);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButton), Color.Default);

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioButton)b).OnCheckedChanged((bool)n));

        public RadioButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = true) });
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        void OnCheckedChanged(bool isChecked)
        {
            if (isChecked && Parent is RadioButtonGroupView group)
                group.Select(this);
        }
    }

    public class RadioButtonGroupView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadioButtonGroupView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioButtonGroupView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadioButtonGroupView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioButtonGroupView)b).OnSelectedItemChanged());

        bool _syncing;
        int _checked = -1;

        public event EventHandler SelectedItemChanged;

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        // The Text of the checked button, or null.
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        List<RadioButton> Buttons => Children.OfType<RadioButton>().ToList();

        internal void Select(RadioButton button)
        {
            if (!_syncing)
                Apply(Buttons.IndexOf(button));
        }

        void OnSelectedIndexChanged()
        {
            if (!_syncing)
                Apply(SelectedIndex);
        }

        void OnSelectedItemChanged()
        {
            if (!_syncing)
                Apply(Buttons.FindIndex(b => SelectedItem != null && Equals(b.Text, SelectedItem.ToString())));
        }

        // Checks the button at the index and unchecks the others (-1: none); tells when the checked button changed.
        void Apply(int index)
        {
            var buttons = Buttons;
            if (index < 0 || index >= buttons.Count)
                index = -1;
            var before = _checked;
            _checked = index;
            _syncing = true;
            try
            {
                for (var i = 0; i < buttons.Count; i++)
                    buttons[i].IsChecked = i == index;
                SelectedIndex = index;
                SelectedItem = index < 0 ? null : buttons[index].Text;
            }
            finally
            {
                _syncing = false;
            }
            if (index != before)
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
