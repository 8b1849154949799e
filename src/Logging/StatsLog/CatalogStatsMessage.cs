/*
 * Builds a stats log entry for a loaded catalog. The constructor packs the name, MD5 and
 * last-modified text into a CatalogInfo, then sets the agent id and event name inherited from
 * StatsLogMessage.
 */
namespace Belrabex.Utilities.Logging.StatsLog
{
    public class CatalogStatsMessage : StatsLogMessage
    {
        private CatalogInfo _catalogInfo;


        public CatalogStatsMessage(string agentId, string name, string md5, string lastModified)
        {
            CatalogInfo = new CatalogInfo
                              {
                                  CatalogName = name,
                                  MD5 = md5,
                                  LastModified = lastModified
                              };
            AgentId = agentId;
            // The event name is fixed, so every message of this type reports the same event.
            Event = "CatalogLoaded";
        }

        public CatalogInfo CatalogInfo
        {
            get { return _catalogInfo; }
            set { _catalogInfo = value; }
        }
    }


    public class CatalogInfo
    {
        public string CatalogName { get; set; }

        public string MD5 { get; set; }

        public string LastModified { get; set; }
    }
}
