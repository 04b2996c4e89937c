/*
 * Reads five Self Service switches from the SelfService subsection of the TrackItConfig
 * configuration and exposes them as read-only flags. The switches are read once, when the object
 * is constructed.
 */
using TrackIt.Core.Configuration;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The Self Service settings of the system configuration file, TrackItConfig.
    /// </summary>
    public class SelfServiceConfiguration : ConfigurationDataHandler
    {
        public SelfServiceConfiguration()
            : base("TrackItConfig")
        {
            // The values are read only here, so an existing instance keeps the settings it was
            // built with.
            ConfigurationSection section = ComponentRootSection.GetSubsection("SelfService");
            AllowAttachments = IsTrue(section, "allowAttachments");
            AllowSolutionAttachments = IsTrue(section, "allowSolutionAttachments");
            CompleteEnabled = IsTrue(section, "completeEnabled");
            ShowRunAudit = IsTrue(section, "showRunAudit");
            AllowAutoCreate = IsTrue(section, "allowAutoCreate");
        }

        public bool AllowAttachments { get; private set; }

        public bool AllowSolutionAttachments { get; private set; }

        public bool CompleteEnabled { get; private set; }

        public bool ShowRunAudit { get; private set; }

        public bool AllowAutoCreate { get; private set; }

        /// <summary>
        /// bool.Parse accepts only true or false, in any letter case and with surrounding white
        /// space. Any other text throws FormatException, so a value such as yes or 1 makes
        /// construction fail.
        /// </summary>
        private static bool IsTrue(ConfigurationSection section, string parameterName)
        {
            return bool.Parse(section.GetStringParameter(parameterName).Value);
        }
    }
}
