using System;
using System.Net;
using System.Net.Sockets;
using DeployLX.Licensing.v3;

/// <summary>
/// The network part of FloatingLicenseClient: sending a message to the floating license server
/// and waiting for its signed reply. Until a server is known, the message goes to the broadcast
/// and multicast addresses and the first server whose reply is correctly signed is kept.
/// </summary>
internal sealed partial class FloatingLicenseClient
{
    /// <summary>
    /// Sends a message and waits up to timeout milliseconds (-1 for ever) for the reply. Returns
    /// the answer the reply carries, or NotValidated when none came or it was unreadable or not
    /// correctly signed.
    /// </summary>
    private aJ SendAndReceive(NetworkMessage request, int timeout, out NetworkMessage reply)
    {
        reply = null;
        byte[] data = request.ToBytes();
        using(UdpClient client = new UdpClient())
        {
            client.EnableBroadcast = true;
            client.Client.ReceiveTimeout = timeout < 0 ? 0 : Math.Max(1, timeout);
            if(_server != null)
            {
                client.Send(data, data.Length, _server);
            }
            else
            {
                client.Send(data, data.Length, _broadcastEndPoint);
                client.Send(data, data.Length, _multicastEndPoint);
            }
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            byte[] answer;
            try
            {
                answer = client.Receive(ref remote);
            }
            catch(SocketException)
            {
                return OnValidation(_server == null ? aK.NoMachinesFound : aK.ServerFound, aJ.NotValidated);
            }
            aJ type = aJ.NotValidated;
            try
            {
                reply = NetworkMessage.FromBytes(answer, answer.Length);
                if(!VerifySignature(reply)) reply = null;
                else if(reply.Values["Result"] != null) type = (aJ)Enum.Parse(typeof(aJ), reply.Values["Result"].ToString(), true);
            }
            catch(Exception)
            {
                reply = null;
            }
            if(reply == null)
            {
                return OnValidation(aK.InvalidReply, aJ.NotValidated);
            }
            if(_server == null)
            {
                _server = remote;
                _serverData = reply.Payload;
            }
            return OnValidation(aK.ServerFound, type);
        }
    }

    /// <summary>
    /// Renews the checked-out license; true when the server confirmed it.
    /// </summary>
    private bool Renew(NetworkMessage message)
    {
        // The same (hidden) value names as the checkout in RequestCheckout.
        message.Values[StringDecoder.a("ᒵᓒᓌᓎᓗᓜᓎᒲᓍ")] = _limit.License.LicenseId;
        message.Values[StringDecoder.a("ᒵᓒᓖᓒᓝᒲᓍ")] = _limit.Id;
        NetworkMessage reply;
        return SendAndReceive(message, 5000, out reply) == aJ.Validated;
    }
}
