/*
 * Reads a custom configuration section. Optional child elements set global
 * ApplicationConfiguration options: manager mode and assembly path, command type, and source-code
 * output. Each DatabaseProperties/DatabaseProperty element becomes a DatabaseProperty, and its
 * connection string is completed with decrypted credentials. The method returns a dictionary from
 * property name to DatabaseProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.Data;
using Minonex.ORM.Base;
using Minonex.Data;
using Minonex.Data.Configuration;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 功能描述：配制文件处理者。,处理dbproperty配置段
    /// 前 缀：DataPropertyConfigurationHandler
    /// 建立时间：2010-8-16
    /// 版本：V1.0
    /// </summary>
    public class DataPropertyConfigurationHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler 成员

        public object Create(object parent, object context, XmlNode section)
        {

            Dictionary<string, DatabaseProperty> pp = new Dictionary<string, DatabaseProperty>();

            //处理PersistenceManagerType
            XmlNode node = section.SelectSingleNode("PersistenceManagerType");

            if (!object.Equals(node, null))
            {
                // Enum.Parse ignores case here and throws if the text names no
                // PersistenceManagerType member. The assembly attribute is read only when it is
                // present.
                ApplicationConfiguration.PersistenceManagerType = (PersistenceManagerType)Enum.Parse(typeof(PersistenceManagerType), node.InnerText.Trim(), true);
                if (node.Attributes["PersistenceMangerAssembly"] != null)
                    ApplicationConfiguration.PersistenceMangerAssembly = node.Attributes["PersistenceMangerAssembly"].Value;
            }

            //处理 SqlCommandType
            node = section.SelectSingleNode("SqlCommandType");

            // The value is matched case-insensitively. Any other value, or a missing element,
            // leaves CommandType as it already was.
            if (!object.Equals(node, null) && node.InnerText.ToLower() == "storedprocedure")
            {
                ApplicationConfiguration.CommandType = CommandType.StoredProcedure;
            }

            //输出代码
            node = section.SelectSingleNode("OutPutSourceCode");

            if (!object.Equals(node, null) && node.InnerText.ToLower() == "true")
            {

                ApplicationConfiguration.OutPutSourceCode = true;
                // When output is enabled, the SourceCodePath attribute must be present, or reading
                // its Value throws.
                ApplicationConfiguration.SourceCodePath = node.Attributes["SourceCodePath"].Value;


            }

            //处理数据效库属性

            XmlNodeList nodes = section.SelectNodes("DatabaseProperties/DatabaseProperty");

            foreach (XmlNode node2 in nodes)
            {
                DatabaseProperty p = new DatabaseProperty();

                // DataBaseType and ConnectionString are required child elements. If either is
                // missing, SelectSingleNode returns null and reading InnerText throws.
                p.DatabaseType = ApplicationConfiguration.GetDataBaseType(node2.SelectSingleNode("DataBaseType").InnerText);
                p.ConnectionString = node2.SelectSingleNode("ConnectionString").InnerText;

                //处理加密保存的数据库连接用户名和密码
                XmlNode userIDNode = node2.SelectSingleNode("UserID");

                if (userIDNode != null && !string.IsNullOrEmpty(userIDNode.InnerText))
                {
                    // UserID and Password are stored DES-encrypted and decrypted through
                    // CryptService. Absent or empty elements are skipped.
                    p.UserID = CryptService.DESDecrypt(userIDNode.InnerText);
                }

                XmlNode pwd = node2.SelectSingleNode("Password");

                if (pwd != null && !string.IsNullOrEmpty(pwd.InnerText))
                {
                    p.Password = CryptService.DESDecrypt(pwd.InnerText);
                }

                // ConnectionString acts as a format string: {0} receives the user ID and {1} the
                // password. With decrypted values sa and pw, "User ID={0};Password={1}" becomes
                // "User ID=sa;Password=pw". Literal braces must be doubled.
                p.ConnectionString = string.Format(p.ConnectionString, p.UserID, p.Password);

                // An element with no attributes is stored as "default", and a second such element
                // throws. Otherwise the first attribute's text is the key whatever its name, and a
                // repeated key makes Dictionary.Add throw.
                if (node2.Attributes.Count <= 0)
                {
                    if (pp.ContainsKey("default"))
                        throw new Exception();

                    pp.Add("default", p);
                }
                else
                {
                    pp.Add(node2.Attributes[0].InnerText, p);
                }
            }

            return pp;
        }
        #endregion


    }
}
