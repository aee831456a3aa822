namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// What the patcher service (HiPatchService) offers its clients over .NET Remoting.
    /// </summary>
    public interface IPatcherServiceAPI
    {
        /// <summary>
        /// Asks the service to check for updates now; -1 for every product.
        /// </summary>
        void CheckForUpdatesNow(int productID);
    }
}
