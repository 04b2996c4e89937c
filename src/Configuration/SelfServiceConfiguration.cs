/*
 * Builds the self-service portal's settings in one pass: the constructor reads a fixed set of
 * subsections under the component's root configuration section and keeps the result in fields and
 * read-only properties. The work-order field and module sections become lists of parameter keys
 * that are marked visible. The custom-link section becomes link objects. The miscellaneous section
 * supplies the logo URL and company name, and the Windows authentication section supplies the
 * pass-through switch and its domain. Nothing is read again after construction, so getting fresh
 * values means building a new instance.
 */
using System;
using System.Collections.Generic;
using TrackIt.Application.Web.Base.Configuration;
using TrackIt.Core.Configuration;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.SelfService.Configuration
{
    /// <summary>
    /// The base class receives ConfigurationLocatorKey, and every section read below is a
    /// subsection of the ComponentRootSection it exposes.
    /// </summary>
    public class SelfServiceConfiguration : ConfigurationDataHandler
    {

        /// <summary>
        /// SelfServiceController.GetConfiguration uses this same string for the locator whose
        /// client cache checksum it resets when forced.
        /// </summary>
        public const string ConfigurationLocatorKey = "TrackIt.Application.Web.SelfService";

        private const string NewWorkOrderFieldsSectionName = "NewWorkOrderFields";
        private const string ViewWorkOrderFieldsSectionName = "ViewWorkOrderFields";
        private const string RequestForChangeWorkOrderFieldsSectionName = "RequestForChangeWorkOrderFields";
        private const string ModulesSectionName = "Modules";
        private const string MiscellaneousSectionName = "Miscellaneous";
        private const string WindowsAuthenticationSectionName = "WindowsAuthentication";
        private const string CustomLinksSectionName = "CustomLinks";


        private const string LogoUrlParameterName = "logoUrl";
        private const string CompanyNameParameterName = "companyName";
        private const string PassThroughEnabledParameterName = "passThroughEnabled";
        private const string PassThroughDomainParameterName = "passThroughDomain";

        /// <summary>
        /// These are attributes on individual parameters, read with GetAttribute, unlike the
        /// parameter names above, which are looked up as whole parameters.
        /// </summary>
        private const string UrlAttributeName = "url";
        private const string TextAttributeName = "text";
        private const string VisibleAttributeName = "visible";

        /// <summary>
        /// These are filled only by the constructor and keep parameter keys in the order
        /// GetParameters enumerates them.
        /// </summary>
        private StringList _newWorkOrderFields;
        private StringList _viewWorkOrderFields;
        private StringList _requestForChangeWorkOrderFields;
        private StringList _modules;
        private List<CustomLink> _customLinks;

        public SelfServiceConfiguration()
            : base(ConfigurationLocatorKey)
        {
            _newWorkOrderFields = new StringList();
            // Only the parameter's key is kept, and only when its visible attribute passes the
            // check below, so hidden fields never reach the list.
            foreach (var item in ComponentRootSection.GetSubsection(NewWorkOrderFieldsSectionName).GetParameters())
            {
                // bool.TrueString is "True", and the comparison ignores case, so "true" or "TRUE"
                // keep the field, while "1", "yes" or an empty value drop it.
                if (item.Value.GetAttribute(VisibleAttributeName).Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    _newWorkOrderFields.Add(item.Key);
                }
            }

            _viewWorkOrderFields = new StringList();
            foreach (var item in ComponentRootSection.GetSubsection(ViewWorkOrderFieldsSectionName).GetParameters())
            {
                if (item.Value.GetAttribute(VisibleAttributeName).Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    _viewWorkOrderFields.Add(item.Key);
                }
            }

            _requestForChangeWorkOrderFields = new StringList();
            foreach (var item in ComponentRootSection.GetSubsection(RequestForChangeWorkOrderFieldsSectionName).GetParameters())
            {
                if (item.Value.GetAttribute(VisibleAttributeName).Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    _requestForChangeWorkOrderFields.Add(item.Key);
                }
            }

            _modules = new StringList();
            foreach (var item in ComponentRootSection.GetSubsection(ModulesSectionName).GetParameters())
            {
                if (item.Value.GetAttribute(VisibleAttributeName).Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    _modules.Add(item.Key);
                }
            }

            // Unlike the loops above, this one tolerates parameters that lack any of the three
            // attributes; a missing attribute counts as not visible or as an empty value.
            _customLinks = new List<CustomLink>();
            foreach (var item in ComponentRootSection.GetSubsection(CustomLinksSectionName).GetParameters())
            {
                var visibleAttrib = item.Value.GetAttribute(VisibleAttributeName);
                bool visible = (visibleAttrib != null && visibleAttrib.Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase));

                var urlAttrib = item.Value.GetAttribute(UrlAttributeName);
                string url = (urlAttrib != null ? urlAttrib.Value : null);

                var textAttrib = item.Value.GetAttribute(TextAttributeName);
                string text = (textAttrib != null ? textAttrib.Value : null);

                // A link is added only when all three conditions hold; for example, visible="true"
                // with a blank url is skipped without error.
                if (visible && !string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(text))
                {
                    _customLinks.Add(new CustomLink(url, text));
                }
            }


            ConfigurationSection miscellaneousSection = ComponentRootSection.GetSubsection(MiscellaneousSectionName);

            // The raw string values are stored without validation.
            LogoUrl = miscellaneousSection.GetStringParameter(LogoUrlParameterName).Value;
            CompanyName = miscellaneousSection.GetStringParameter(CompanyNameParameterName).Value;

            ConfigurationSection windowsAuthenticationSection = ComponentRootSection.GetSubsection(WindowsAuthenticationSectionName);

            StringConfigurationParameter isPassThroughEnabledParameter = windowsAuthenticationSection.GetStringParameter(PassThroughEnabledParameterName);
            // Unlike the visible attributes, a missing parameter here is allowed and means false;
            // only a value equal to "true" in any casing turns pass-through on.
            IsPassThroughEnabled = isPassThroughEnabledParameter != null && string.Compare(isPassThroughEnabledParameter.Value, "true", ignoreCase: true) == 0;
            // AccountController joins this domain with a bare user name when a login has no
            // backslash.
            PassThroughDomain = windowsAuthenticationSection.GetStringParameter(PassThroughDomainParameterName).Value;
        }

        /// <summary>
        /// The getter returns the field itself rather than a copy, so a caller that edits the list
        /// changes what every later reader of this instance sees.
        /// </summary>
        public StringList NewWorkOrderFields
        {
            get
            {
                return _newWorkOrderFields;
            }
        }

        public StringList ViewWorkOrderFields
        {
            get
            {
                return _viewWorkOrderFields;
            }
        }

        public StringList RequestForChangeWorkOrderFields
        {
            get
            {
                return _requestForChangeWorkOrderFields;
            }
        }

        public StringList Modules
        {
            get
            {
                return _modules;
            }
        }

        public List<CustomLink> CustomLinks
        {
            get
            {
                return _customLinks;
            }
        }

        /// <summary>
        /// Like the other auto-properties, this is set only in the constructor.
        /// </summary>
        public string LogoUrl
        {
            get;
            private set;
        }

        public string CompanyName
        {
            get;
            private set;
        }

        public bool IsPassThroughEnabled
        {
            get;
            private set;
        }

        public string PassThroughDomain
        {
            get;
            private set;
        }
    }
}
