namespace norvoMex
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int ivSplash = 2131230720;
			public const int wvHTML = 2131230721;
		}

		public partial class Layout
		{
			public const int Main = 2130903040;
		}
	}
}
