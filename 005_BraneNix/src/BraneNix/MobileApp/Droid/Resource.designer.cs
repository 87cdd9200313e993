#pragma warning disable 1591

namespace BraneNix.MobileApp.Droid {
	
	
	/// <summary>
	///  fake class to replace the normal R
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Layout {

			public const int Tabbar = 2131427328;

			public const int Toolbar = 2131427329;
		}


	}
}
#pragma warning restore 1591
