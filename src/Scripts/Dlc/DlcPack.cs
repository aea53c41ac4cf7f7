using System;
using System.Xml;

// One <Pack> of the DLC index.
public class DlcPack
{
    public string Id { get; private set; }
    public int Version { get; private set; }
    public string Url { get; private set; }
    public int Stage { get; private set; }
    public string Tag { get; private set; }
    public bool Released { get; private set; }
    public bool BuiltIn { get; private set; }
    public bool MustHave { get; private set; }
    public bool PrivateUpdate { get; private set; }
    public int ForceMinVersion { get; private set; }
    public string FreeId { get; private set; }
    public Version AppVersion { get; private set; }
    public Category category;
    public int time;            // days after the previous pack that this one becomes visible
    public int visibleTime;     // seconds
    public string availableDay;
    public bool originalBundle;
    public bool BDComplete;
    public bool Available;

    public DlcPack(XmlNode a_node)
    {
        Id = a_node.GetAttributeString("Id");
        Version = a_node.GetAttributeInt("Version", 1);
        Url = a_node.GetAttributeString("Url");
        Stage = a_node.GetAttributeInt("Stage");
        Tag = a_node.GetAttributeString("Tag");
        Released = a_node.GetAttributeBool("Released", true);
        BuiltIn = a_node.GetAttributeBool("BuiltIn");
        MustHave = a_node.GetAttributeBool("MustHave");
        PrivateUpdate = a_node.GetAttributeBool("PrivateUpdate");
        ForceMinVersion = a_node.GetAttributeInt("ForceMinVersion", 1);
        FreeId = a_node.GetAttributeString("FreeId", null);
        AppVersion = new Version(a_node.GetAttributeString("AppVersion", "0.0"));
        category = (Category)Enum.Parse(typeof(Category), a_node.GetAttributeString("Category", "All"));
        time = a_node.GetAttributeInt("Time");
    }
}
