// Plain stand-ins for the game's networking (ConnectionManager, clients and their connection
// statistics). This build runs a single local game: no connection is ever made.
using System.Collections.Generic;

public class ConnectionManager : SingletonMonoBehaviour<ConnectionManager>
{
	public ClientInfoCollection Clients = new ClientInfoCollection();

	public bool IsServer { get; set; } = true;

	public int ClientCount() => Clients.List.Count;
}

public class ClientInfoCollection
{
	public List<ClientInfo> List = new List<ClientInfo>();
}

public class ClientInfo
{
	public int playerId;

	public NetConnection[] netConnection = { new NetConnection() };
}

public class NetConnection
{
	public NetConnectionStats GetStats() => new NetConnectionStats();
}

public class NetConnectionStats
{
	public void GetStats(float _f, out int _rateSent, out int _messagesSent, out int _rateRecv, out int _messagesRecv)
	{
		_rateSent = _messagesSent = _rateRecv = _messagesRecv = 0;
	}
}
