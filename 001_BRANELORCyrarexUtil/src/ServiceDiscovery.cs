namespace BRANELOR.Cyrarex.Util
{
    public static class ServiceDiscovery
    {
        /// <summary>
        /// The version that ServiceDiscoverer looks for in service addresses when it is given none:
        /// the product's version.
        /// </summary>
        public const string DefaultVersion = VersionClass.FullVersion;
    }
}
