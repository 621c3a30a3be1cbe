/*
 * Small shared types: app_feat_lev levels, Xamarin.Forms colors and sizes for frame_property, and
 * WEBPAGES choices.
 */
using Xamarin.Forms;

namespace CyriLin
{
	namespace my_code
	{
		internal enum app_feat_lev
		{
			/// <summary>
			/// NONE is zero, the default app_feat_lev value.
			/// </summary>
			NONE,
			LEV1,
			LEV2,
			LEV3
		}

		public struct frame_property
		{
			public ushort height;
			public Color bgcolor;
			public Color border;
			public ushort padding;
		}
	}

	namespace ui
	{

		public enum WEBPAGES
		{
			PRIVACY,
			TERMS,
			LICENSES
		}
	}
}
