namespace TalvaTro
{
    /// <summary>
    /// 更新状态
    /// </summary>
    public enum UpdateState
    {
        /// <summary>
        /// 初始化
        /// </summary>
        initializing,
        /// <summary>
        /// 关闭主程序
        /// </summary>
        closeingmain,
        /// <summary>
        /// 下载文件
        /// </summary>
        downloading,
        /// <summary>
        /// 替换文件
        /// </summary>
        replacing,
        /// <summary>
        /// 启动主程序
        /// </summary>
        startmain,
        /// <summary>
        /// 更新成功
        /// </summary>
        success,
        /// <summary>
        /// 无需更新
        /// </summary>
        noupdate,
        /// <summary>
        /// 更新出错
        /// </summary>
        error
    }
}
