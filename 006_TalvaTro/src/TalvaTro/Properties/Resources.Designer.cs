namespace TalvaTro.Properties
{
    /// <summary>
    /// 强类型资源类：更新状态图标
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// 此类使用的缓存的 ResourceManager 实例
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("TalvaTro.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 当前线程的 CurrentUICulture 属性
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap error
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("error", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap loading
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("loading", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap success
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("success", resourceCulture))); }
        }
    }
}
