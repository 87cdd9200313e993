// Stand-in for Prism.Forms: the http://prismlibrary.com XAML namespace and access for Prism.Unity.Forms.
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: InternalsVisibleTo("Prism.Unity.Forms")]
