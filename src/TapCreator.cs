/*
 * Creates a network adapter for one stored connection on a worker thread, saves the returned
 * device as that connection's dev-node option, then reconnects connections flagged for
 * auto-reconnect. A caller builds the object with the connection key and calls StartCreation,
 * which may block until the work ends. The connection shows a creating state meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed class TapCreator{
    private string _tunnel_key;
    private int _tunnel_port_number;
    private bool _skip_disconnect;
    public TapCreator(string tunnel_key, int tunnel_port_number, bool skip_disconnect = false){
        _tunnel_key = tunnel_key;
        _tunnel_port_number = tunnel_port_number;
        _skip_disconnect = skip_disconnect;
    }
    public void StartCreation(bool wait){
        // A background thread does not keep the process alive, so with wait false the work can be
        // cut short at exit.
        Thread j = new Thread(run);
        j.IsBackground = true;
        j.Start();
        if (wait){
            j.Join();
        }
    }
    private void run(){
        Console.WriteLine("stated tap creation");
        // The loop walks a copy of the values, and any other running connection ends the run
        // before the state changes.
        foreach (OpenVpnConnection check_conn in new List<OpenVpnConnection>(CMainForm.Connections.Values)) {
            if(check_conn.IsRunning() && check_conn.GetConfigFolder() != _tunnel_key){
                return;
            }
        }
        OpenVpnConnection c;
        AdapterNode config;
        try{
            // An unknown key or a failed config read ends the run quietly, with no log entry.
            c = CMainForm.Connections[_tunnel_key];
            config = c.GetConfig();
        } catch (Exception err) {
            return;
        }
        // skip_disconnect picks the pending state here and also keeps that state at the end.
        if (_skip_disconnect){
            c.SetState(ConnectionMonitor.StateCreatingPending);
        } else {
            c.SetState(ConnectionMonitor.StateCreating);
        }
        // "FAIL" and "NOSERVICE" are logged, null is ignored, and any other string is taken as the
        // device name.
        string retval = AppUtilities.FindFreeTapDevice(config.GetViscositySetting("name"));
        if(retval=="FAIL"){
            c.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ")+Localizer.Translate("Failed to create adapter.", string.Empty));
        } else if (retval == "NOSERVICE") {
            c.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ")+Localizer.Translate("Unable to communicate with service.", string.Empty));
            c.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ")+Localizer.Translate("Failed to create adapter.", string.Empty));
        } else if(retval!=null){
            try {
                // The config is fetched again here rather than reusing the one above; if storing the
                // device fails, the new adapter is removed again.
                config = CMainForm.Connections[_tunnel_key].GetConfig();
                config.SetMultiValueOption("dev-node", retval);
                config.SaveToFile();
            } catch (Exception err) {
                c.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ")+Localizer.Translate("Failed to create adapter.", string.Empty));
                AppUtilities.SendHelperCommand(new [] { "removeNetworkAdapter", retval }, true);
            }
        }
        // Clearing the flag before OnConnect means each connection is restarted once, and its
        // first dev-node adapter is enabled.
        foreach (OpenVpnConnection cc in new List<OpenVpnConnection>(CMainForm.Connections.Values)) {
            if (cc.GetAutoReconnect()) {
                cc.SetAutoReconnect(false);
                cc.OnConnect();
                if (cc.GetConfig().GetOptionValues("dev-node") != null && cc.GetConfig().GetOptionValues("dev-node").Count > 0) {
                    AppUtilities.SetAdapterEnabled(cc.GetConfig().GetOptionValues("dev-node")[0],true,true);
                }
            }
        }
        if (!_skip_disconnect) {
            c.SetState(ConnectionMonitor.StateDisconnected);
        }
        Console.WriteLine("finished tap creation");
    }
}
