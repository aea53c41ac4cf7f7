using System.Collections.Generic;
using System.Xml.Serialization;

// The entries of pc_english_credits_data.xml, in order.
[XmlRoot("credits")]
public class CreditsData
{
	[XmlElement("entry")]
	public List<CreditsEntry> entries = new List<CreditsEntry>();
}
