/*
 * Web client whose every request times out after five seconds, used for the remote support
 * downloads.
 */
using System;
using System.Net;

namespace DorteDor.RemoteSupport;

public class WebClientWithTimeout : WebClient
{
    protected override WebRequest GetWebRequest(Uri address)
    {
        var wr = base.GetWebRequest(address);
        wr.Timeout = 5000; // timeout in milliseconds
        return wr;
    }
}
