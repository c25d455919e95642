/*
 * Holds S3 storage options and writes them as an AmazonS3Options XML fragment that FromXml reads
 * back through the same child element names.
 */
using System;
using System.Text;
using System.Xml;

public class S3Options : OptionsBase
{
    public const string RootElementName = "AmazonS3Options";

    public int StorageClass;
    public bool ServerSideEncryption;
    public bool Accelerate;
    public string Profile;

    public S3Options()
    {

    }

    public S3Options(bool serverSideEncryption, int storageClass)
    {
        ServerSideEncryption = serverSideEncryption;
        StorageClass = storageClass;
    }

    public override string Serialize()
    {
        StringBuilder s = new StringBuilder();
        s.Append("      <" + RootElementName + ">\n");
        // ServerSideEncryption travels in the EnableChunkedUpload element and Accelerate in
        // UseReducedRedundancyStorage; bool.ToString yields True or False, which Boolean.Parse
        // accepts on the way back.
        s.AppendFormat("         <EnableChunkedUpload>{0}</EnableChunkedUpload>\n",
            ServerSideEncryption.ToString());
        s.AppendFormat("         <MaxThreads>{0}</MaxThreads>\n",
            ObjectPermissionConverter.ToStorageClassName(StorageClass));
        s.AppendFormat("         <UseReducedRedundancyStorage>{0}</UseReducedRedundancyStorage>\n",
            Accelerate.ToString());
        // A null Profile is omitted, so reading back leaves it null; Escape keeps characters such
        // as < and & from breaking the markup.
        if (Profile != null)
            s.AppendFormat("         <RegionEndpointCode>{0}</RegionEndpointCode>\n",
                System.Security.SecurityElement.Escape(Profile));
        s.Append("      </" + RootElementName + ">\n");
        return s.ToString();
    }
    /// <summary>
    /// Missing elements keep the defaults (StorageClass 0, both flags false, Profile null);
    /// Boolean.Parse throws FormatException on text other than true or false.
    /// </summary>
    public static S3Options FromXml(System.Xml.XmlNode node)
    {
        S3Options result = new S3Options();
        if (node["EnableChunkedUpload"] != null)
            result.ServerSideEncryption = Boolean.Parse(node["EnableChunkedUpload"].InnerText);
        if (node["MaxThreads"] != null)
            result.StorageClass = ObjectPermissionConverter.ParseStorageClass(node["MaxThreads"].InnerText);
        if (node["UseReducedRedundancyStorage"] != null)
            result.Accelerate = Boolean.Parse(node["UseReducedRedundancyStorage"].InnerText);
        if (node["RegionEndpointCode"] != null)
            result.Profile = node["RegionEndpointCode"].InnerText;
        return result;
    }
}
