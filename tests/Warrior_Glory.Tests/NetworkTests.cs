using TMPro;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class NetworkTests
{
    private static ZNet NewZNet(bool server)
    {
        ZNet previous = ZNet.instance;
        ZNet znet = new GameObject(server ? "_ZNetServer" : "_ZNetClient").AddComponent<ZNet>();
        znet.m_isServer = server;
        ZNet.instance = previous;
        return znet;
    }

    private static ZPackage Version(string version)
    {
        var pkg = new ZPackage();
        pkg.Write(version);
        return pkg;
    }

    /// <summary>A server and a client of this build, connected on both sides.</summary>
    private static (ZNet server, ZNet client, ZNetPeer onServer, ZNetPeer onClient) Connected()
    {
        ZNet server = NewZNet(true), client = NewZNet(false);
        var (onServer, onClient) = ZNet.Link(server, "server", client, "client");
        server.OnNewConnection(onServer);
        client.OnNewConnection(onClient);
        return (server, client, onServer, onClient);
    }

    [Fact]
    public void Handshake_SameVersionIsValidated_AnotherVersionIsRefused()
    {
        var (server, _, onServer, _) = Connected();
        Assert.Contains(onServer.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.Empty(Warrior_GloryPlugin.ConnectionError);

        // A client of another build: the server drops it and does not list it.
        ZNet other = NewZNet(false);
        var (otherOnServer, otherOnClient) = ZNet.Link(server, "server", other, "other");
        server.OnNewConnection(otherOnServer);
        otherOnClient.m_rpc.Invoke("Warrior_Glory_VersionCheck", Version("0.9.0"));
        Assert.DoesNotContain(otherOnServer.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.DoesNotContain(otherOnServer, server.GetPeers());

        // A server of another build: the client names both versions and disconnects.
        ZNet oldServer = NewZNet(true), ourClient = NewZNet(false);
        var (onOldServer, onOurClient) = ZNet.Link(oldServer, "old", ourClient, "ours");
        ourClient.OnNewConnection(onOurClient);
        onOldServer.m_rpc.Invoke("Warrior_Glory_VersionCheck", Version("0.9.0"));
        try
        {
            Assert.Contains(Warrior_GloryPlugin.ModVersion, Warrior_GloryPlugin.ConnectionError);
            Assert.Contains("0.9.0", Warrior_GloryPlugin.ConnectionError);
            Assert.Empty(ourClient.GetPeers());
            Assert.False(onOurClient.m_rpc.m_socket.IsConnected());
        }
        finally
        {
            Warrior_GloryPlugin.ConnectionError = "";
            RpcHandlers.ValidatedPeers.Clear();
        }
    }

    [Fact]
    public void Disconnect_RemovesThePeerOnTheServerOnly()
    {
        var (server, client, onServer, onClient) = Connected();
        RpcHandlers.ValidatedPeers.Add(onClient.m_rpc);
        try
        {
            client.Disconnect(onClient);
            Assert.Contains(onClient.m_rpc, RpcHandlers.ValidatedPeers);
            server.Disconnect(onServer);
            Assert.DoesNotContain(onServer.m_rpc, RpcHandlers.ValidatedPeers);
        }
        finally
        {
            RpcHandlers.ValidatedPeers.Clear();
        }
    }

    [Fact]
    public void ConnectError_AppendsTheErrorOnlyWhileThePanelIsShown()
    {
        GameObject ui = new("_ConnectUI");
        ui.SetActive(false);
        FejdStartup startup = ui.AddComponent<FejdStartup>();
        startup.m_connectionFailedPanel = new GameObject("panel");
        startup.m_connectionFailedPanel.SetActive(false);
        startup.m_connectionFailedError = startup.m_connectionFailedPanel.AddComponent<TextMeshProUGUI>();
        startup.m_connectionFailedError.text = "before";
        Warrior_GloryPlugin.ConnectionError = "Warrior_Glory Installed: 1.1.0\n Needed: 0.9.0";
        try
        {
            startup.ShowConnectError(ZNet.ConnectionStatus.Connected);
            Assert.Equal("before", startup.m_connectionFailedError.text);

            startup.ShowConnectError(ZNet.ConnectionStatus.ErrorVersion);
            Assert.Equal("$error_incompatibleversion\n" + Warrior_GloryPlugin.ConnectionError, startup.m_connectionFailedError.text);
            Assert.Equal(15f, startup.m_connectionFailedError.fontSizeMin);
            Assert.Equal(25f, startup.m_connectionFailedError.fontSizeMax);
        }
        finally
        {
            Warrior_GloryPlugin.ConnectionError = "";
        }
    }
}
