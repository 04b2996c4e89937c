namespace TrackIt.DataAccess
{
    public static class ConfigurationManager
    {
        public static class ConnectionInformationConfiguration
        {
            /// <summary>
            /// The connection string named TrackIt in the application's configuration file.
            /// </summary>
            public static ConnectionInformation Default
            {
                get { return new ConnectionInformation(System.Configuration.ConfigurationManager.ConnectionStrings["TrackIt"].ConnectionString); }
            }
        }
    }
}
