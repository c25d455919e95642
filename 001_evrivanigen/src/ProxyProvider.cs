/// <summary>
/// Classe utilizada para condensar informações de configuração relativo a proxy no sistema.
/// </summary>
public static class ProxyProvider
{
    /// <summary>
    /// Método utilizado para retornar o IWebProxy para utilização e efetuar requisições web via proxy.
    /// </summary>
    /// <returns> Proxy a ser utilizado na conexão. </returns>
    public static System.Net.IWebProxy GetProxy()
    {
        switch (ServerSettings.Instance.Limit)
        {
            case 0: // Without proxy
                {
                    return null;
                }

            case 1: // Default proxy
                {
                    var defaultProxy = System.Net.WebRequest.DefaultWebProxy;
                    if (defaultProxy != null)
                    {
                        defaultProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        return defaultProxy;
                    }
                    else
                    {
                        Logger.Instance.Warning(StringTable.Get(38139));
                        return null;
                    }
                }

            case 2: // Custom proxy
                {
                    var customProxy = new System.Net.WebProxy(ServerSettings.Instance.Domain.Value, ServerSettings.Instance.Port.IntValue);
                    if (!ServerSettings.Instance.AllowRemote.BoolValue || string.IsNullOrEmpty(ServerSettings.Instance.Username.Value))
                    {
                        return customProxy;
                    }

                    customProxy.Credentials = new System.Net.NetworkCredential(ServerSettings.Instance.Username.Value, ServerSettings.Instance.Password.Value, ServerSettings.Instance.Token.Value);
                    return customProxy;
                }

            default:
                {
                    Logger.Instance.Warning(StringTable.Get(37971));
                    break;
                }
        }

        return null;
    }
}
