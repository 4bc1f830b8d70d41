namespace Challenger
{
    public static class UINavigationUtility
    {
        /// <summary>
        /// Header icon kinds, passed where LayoutHelper.GetIcon takes a width: 0 keeps the icon's own size.
        /// </summary>
        public static class NavigationType
        {
            public const int BACK = 0;
        }
    }
}
