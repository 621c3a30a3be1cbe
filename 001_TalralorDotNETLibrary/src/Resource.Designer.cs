#pragma warning disable 1591

namespace Talralor.DotNETLibrary {
	
	
	/// <summary>
	///  Fallback class for referencing own resources in order to avoid errors in Visual Studio with libraries
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public partial class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
	}
}

#pragma warning restore 1591
