namespace JalviRel.Resources
{
    /// <summary>
    /// 资源安装选项
    /// </summary>
    public class ResourceInstallOption
    {
        /// <summary>
        /// 是否覆盖已存在的文件
        /// </summary>
        public bool OverWriteExistFile { get; set; }
    }
}
