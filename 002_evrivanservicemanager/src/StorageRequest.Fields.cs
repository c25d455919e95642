using System;

public abstract partial class StorageRequest
{
	protected const string AuthorizationHeader = "Authorization";
	protected const string AmzSecurityTokenHeader = "x-amz-security-token";
	protected const string InvalidHeaderFormat = "Invalid header {0}: {1}";

	protected const string currentRegionText = "host";
	protected const string productHeaderText = "user-agent";
	protected const string payloadHashHeaderText = "x-amz-content-sha256";
	protected const string locationText = "Location";
	protected const string xmlText = "xml";
	protected const string tileClass = "Code";
	protected const string xmlterm = "Message";
	protected const string tileObject = "Error";
	protected const string nextProperty = "Endpoint";
	protected const string xmldocument = "Region";
	protected const string tempText = "AuthorizationHeaderMalformed";
	protected const string altnameProperty = "Region";
	protected const string forbiddenText = "RequestTimeTooSkewed";
	protected const string dateHeader = "Date";
	protected const string basedateHeader = "Request time too skewed, adjusting to the server's clock.";
	protected const string taskEnum = " (cancelled)";

	protected StorageRequest(StorageConnection connection)
	{
		context = connection;
	}
}
