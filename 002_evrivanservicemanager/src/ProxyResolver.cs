using System.Net;

public static class ProxyResolver
{
    public static IWebProxy CreateProxy()
    {
        switch (AppConfig.Current.ProxyType)
        {
            case 0:
                return null;
            case 1:
                var sysProxy = WebRequest.DefaultWebProxy;
                if (sysProxy != null)
                {
                    sysProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    return sysProxy;
                }
                else
                {
                    FileLogger.Instance.Warn("NO SE PUDO ESTABLECER EL PROXY DEL SISTEMA");
                    return null;
                }
            case 2:
                var proxy = new WebProxy(AppConfig.Current.ProxyHost.Value, AppConfig.Current.ProxyPort.IntValue);
                if (!AppConfig.Current.ProxyAuthRequired.BoolValue)
                    return proxy;
                if (string.IsNullOrEmpty(AppConfig.Current.ProxyUserName.Value))
                    return proxy;
                proxy.Credentials = new NetworkCredential(AppConfig.Current.ProxyUserName.Value,
                    AppConfig.Current.ProxyPassword.Value, AppConfig.Current.ProxyDomain.Value);
                return proxy;
            default:
                FileLogger.Instance.Warn("FORMATO DE PROXY INCORRECTO");
                return null;
        }
    }
}
