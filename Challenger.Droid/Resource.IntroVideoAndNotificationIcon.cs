namespace Challenger.Droid
{
	// Resource ids the designers lack: the intro video (res/raw) and the notification icon of TrainingService.
	// They clash with no id in Resource.designer.cs (drawables) or Resource.StyleAndXml.designer.cs (xml).
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f0203bb
			public const int cardioCloud = 2130838459;
		}

		public partial class Raw
		{
			// aapt resource value: 0x7f080000
			public const int IntroVideo = 2131230720;
		}
	}
}
