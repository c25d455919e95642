/*
 * Holds storage options and converts them to and from a flat XML fragment. Serialize writes one
 * child element per field inside an AmazonS3Options root, and FromXml reads each child back. When
 * an element is absent, FromXml leaves that field at its default of 0, false or null.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

public class S3Options : SerializableOptions
{
    public const string TypeName = "AmazonS3Options";

    public int StorageClass;
    public bool ServerSideEncryption;
    public bool Encrypted;
    public string RegionCode;

    public S3Options() { }

    public S3Options(bool serverSideEncryption, int storageClass)
    {
        this.ServerSideEncryption = serverSideEncryption;
        this.StorageClass = storageClass;
    }

    public override string Serialize()
    {
        var result = new StringBuilder();

        result.Append("<" + TypeName + ">");
        // ServerSideEncryption is written under the element name
        // StorageProvider.UseVersionCheckingElement, and FromXml reads it from the same name, so
        // the two must change together.
        result.AppendFormat("<" + StorageProvider.UseVersionCheckingElement + ">{0}</" + StorageProvider.UseVersionCheckingElement + ">", this.ServerSideEncryption.ToString());
        result.AppendFormat("<" + StorageProvider.OperationsIntervalElement + ">{0}</" + StorageProvider.OperationsIntervalElement + ">", AclPermissionConverter.ToName(this.StorageClass));
        result.AppendFormat("<UseReducedRedundancyStorage>{0}</UseReducedRedundancyStorage>", this.Encrypted.ToString());
        // A null RegionCode omits the element, so FromXml leaves RegionCode null. This is the only
        // value that is XML-escaped.
        if (this.RegionCode != null)
        {
            result.AppendFormat("<AclName>{0}</AclName>", System.Security.SecurityElement.Escape(this.RegionCode));
        }

        result.Append("</" + TypeName + ">");

        return result.ToString();
    }

    public static S3Options FromXml(XmlNode node)
    {
        var result = new S3Options();

        var opn = node[StorageProvider.UseVersionCheckingElement];
        if (opn != null)
        {
            // Boolean.Parse accepts the "True"/"False" text that Serialize writes, but it throws
            // FormatException on any other text.
            result.ServerSideEncryption = Boolean.Parse(node[StorageProvider.UseVersionCheckingElement].InnerText);
        }

        opn = node[StorageProvider.OperationsIntervalElement];
        if (opn != null)
        {
            // StorageClass is stored by name and converted back to an int through
            // AclPermissionConverter.
            result.StorageClass = AclPermissionConverter.FromName(node[StorageProvider.OperationsIntervalElement].InnerText);
        }

        var rrs = node["UseReducedRedundancyStorage"];
        if (rrs != null)
        {
            result.Encrypted = bool.Parse(node["UseReducedRedundancyStorage"].InnerText);
        }

        var aclName = node["AclName"];
        if (aclName != null)
        {
            result.RegionCode = node["AclName"].InnerText;
        }

        return result;
    }
}
