// Stand-in for the Plugin.InputKit library: an entry with validation rules (required, length, e-mail); a FormView around it is told when it changes.
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class AdvancedEntry : StackLayout
    {
        public enum AnnotationType
        {
            None,
            Email,
        }

        static BindableProperty Create<T>(string name, T defaultValue, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(AdvancedEntry), defaultValue, mode,
                propertyChanged: (b, o, n) => FormView.RevalidateAround((Element)b));

        public static readonly BindableProperty TextProperty = Create<string>(nameof(Text), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = Create<string>(nameof(Placeholder), null);
        public static readonly BindableProperty PlaceholderColorProperty = Create(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), Color.Default);
        public static readonly BindableProperty TextFontSizeProperty = Create(nameof(TextFontSize), 14d);
        public static readonly BindableProperty TitleColorProperty = Create(nameof(TitleColor), Color.Default);
        public static readonly BindableProperty AnnotationProperty = Create(nameof(Annotation), AnnotationType.None);
        public static readonly BindableProperty AnnotationColorProperty = Create(nameof(AnnotationColor), Color.Default);
        public static readonly BindableProperty IsAnnotatedProperty = Create(nameof(IsAnnotated), false);
        public static readonly BindableProperty IsPasswordProperty = Create(nameof(IsPassword), false);
        public static readonly BindableProperty IsRequiredProperty = Create(nameof(IsRequired), false);
        public static readonly BindableProperty KeyboardProperty = Create(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty MinLengthProperty = Create(nameof(MinLength), 0);
        public static readonly BindableProperty MaxLengthProperty = Create(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), 0d);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public AnnotationType Annotation { get => (AnnotationType)GetValue(AnnotationProperty); set => SetValue(AnnotationProperty, value); }
        public Color AnnotationColor { get => (Color)GetValue(AnnotationColorProperty); set => SetValue(AnnotationColorProperty, value); }
        public bool IsAnnotated { get => (bool)GetValue(IsAnnotatedProperty); set => SetValue(IsAnnotatedProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public bool IsRequired { get => (bool)GetValue(IsRequiredProperty); set => SetValue(IsRequiredProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MinLength { get => (int)GetValue(MinLengthProperty); set => SetValue(MinLengthProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        // An empty optional entry is valid; otherwise the length must be within MinLength..MaxLength and an e-mail entry must look like one.
        public bool IsValidated
        {
            get
            {
                var text = Text ?? "";
                if (text.Length == 0)
                    return !IsRequired;
                if (text.Length < MinLength || text.Length > MaxLength)
                    return false;
                if (Annotation == AnnotationType.Email)
                    return Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
                return true;
            }
        }
    }
}
