using System;

public abstract partial class StorageRequest
{
	protected const string AuthorizationHeader = "Authorization";
	protected const string AmzSecurityTokenHeader = "x-amz-security-token";
	protected const string InvalidHeaderFormat = "Invalid header {0}: {1}";

	protected const string hostHeader = "host";
	protected const string productHeaderText = "user-agent";
	protected const string payloadHashHeaderText = "x-amz-content-sha256";
	protected const string locationText = "Location";
	protected const string xmlText = "xml";
	protected const string errorCodeElement = "Code";
	protected const string errorMessageElement = "Message";
	protected const string errorElement = "Error";
	protected const string endpointElement = "Endpoint";
	protected const string regionElement = "Region";
	protected const string authorizationHeaderMalformedCode = "AuthorizationHeaderMalformed";
	protected const string requestTimeTooSkewedCode = "RequestTimeTooSkewed";
	protected const string dateHeader = "Date";
	protected const string clockSkewMessage = "Request time too skewed, adjusting to the server's clock.";
	protected const string cancelledSuffix = " (cancelled)";

	protected StorageRequest(StorageConnection connection)
	{
		context = connection;
	}
}
