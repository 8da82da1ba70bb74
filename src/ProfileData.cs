using System;
using System.Collections.Generic;

/// <summary>
/// One stored entry of the connection tree: a connection ("openvpn") or a folder ("folder").
/// SettingsStore keeps the root list and writes it to the settings file.
/// </summary>
[Serializable]
public sealed class ProfileData
{
	/// <summary>Node type: "openvpn" or "folder".</summary>
	public string NodeType;
	
	/// <summary>The connection's folder name, or the folder's display name.</summary>
	public string Key;
	
	/// <summary>Children. Never null, because callers walk the children of every entry, connections included.</summary>
	public List<ProfileData> Children;
	
	public ProfileData(string type, string key, List<ProfileData> children)
	{
		NodeType = type;
		Key = key;
		Children = children ?? new List<ProfileData>();
	}
}
