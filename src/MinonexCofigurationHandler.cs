/*
 * Handles a configuration section by returning null, so reading that section gives no settings
 * object.
 */
using System.Xml;
using System.Configuration;

namespace Minonex.ORM.Service
{
    public class MinonexCofigurationHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler Members

        /// <summary>
        /// The section node is ignored.
        /// </summary>
        object IConfigurationSectionHandler.Create(object parent, object context, System.Xml.XmlNode section)
        {
            return null;
        }

        #endregion
    }
}
