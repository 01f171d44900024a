/*
 * Declares a resource install that takes a ResourceInstallOption, and a parameterless uninstall.
 */
namespace JalviRel.Resources
{
    public interface IResourceManager
    {
        /// <summary>
        /// リソースファイルをインストールする。
        /// </summary>
        void InstallResource(ResourceInstallOption installOption);

        /// <summary>
        /// リソースファイルをアンインストールする。
        /// </summary>
        void UninstallResource();
    }
}
