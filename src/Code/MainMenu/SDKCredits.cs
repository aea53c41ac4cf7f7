/*
 * Scrolling credits screen. On enable it loads the credits entries from an XML resource, which is
 * deserialised once and cached. It then creates a Text object per entry, chosen by font name,
 * under entryParent. Update moves entryParent from below to above as progress rises. When progress
 * reaches 1, scrolling stops and MainMenu.OnCreditsBack is called. Disabling the component
 * destroys the created entries.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine.UI;

//========================================================================================

public class	CreditsEntry
{
	/// <summary>
	/// Maps one XML entry; CreateEntryObject reads text_string and font_name from it.
	/// </summary>
	[XmlElement ("text_string")]
	public	string		text_string;

	[XmlElement ("font_name")]
	public	string		font_name;

	[XmlElement ("text_scale")]
	public	string		text_scale;

	[XmlElement ("alignment")]
	public	string		alignment;

	[XmlElement ("spacing_prefix")]
	public	string		spacing_prefix;

	[XmlElement ("spacing_suffix")]
	public	string		spacing_suffix;

	[XmlElement ("colour")]
	public	string		colour;
}

//========================================================================================

public class SDKCredits : MonoBehaviour
{
	/// <summary>
	/// Fraction of the full scroll covered per second; 1.0 finishes in one second and 0.05 finishes
	/// in twenty.
	/// </summary>
	public	float				scrollRate = 1.0f;

	CreditsData							creditsData;

	public	CreditsObjectType[]		objectTypes;
	
	public	RectTransform				entryParent;

	/// <summary>
	/// Fixed height; 10% of it (32 units) is added as a margin at each end of the scroll.
	/// </summary>
	float				canvasHeight = 320.0f;
	         

	/// <summary>
	/// Scroll progress from 0 (start) to 1 (finished).
	/// </summary>
	float				currYPos = 0.0f;

	bool				active	=	    false;

	void Update ()
	{
		if( active )
		{
			currYPos += scrollRate * Time.deltaTime;

			SetPosition();

			// Clearing active stops further movement and makes sure OnCreditsBack is called only
			// once per run.
			if( currYPos >= 1.0f )
			{
				active = false;
				MainMenu.Instance.OnCreditsBack();
			}
		}
	}

    void OnEnable()
    {
        active = true;
        LoadData();
        // Progress resets on every enable, so the credits always restart from the bottom.
        currYPos = 0;
        SetPosition();
    }

	void SetPosition()
	{
		Vector3	pos = entryParent.position;

		// With a sizeDelta.y of 2000, y runs from -532 to 532 and sits at 0 when currYPos is 0.5;
		// note that this sets the world position.
		entryParent.position = new Vector3( pos.x, Mathf.Lerp( -entryParent.sizeDelta.y * 0.25f - (canvasHeight * 0.1f), (entryParent.sizeDelta.y * 0.25f) + (canvasHeight * 0.1f), currYPos ), pos.z );
	}

	void OnDisable ()
	{
		Cleanup();
	}

	void	Cleanup()
	{
		// Destroy completes at the end of the frame, so removed children still exist until then.
		foreach(Transform child in entryParent)
		{
			Destroy( child.gameObject );
		}
	}

	void	LoadData()
	{
		Cleanup();

		// Deserialisation happens only on the first load; later enables reuse the cached data.
		if( creditsData == null)
		{
			string fullFilePath =	"pc_english_credits_data.xml";
			
			TextAsset	creditsTextAsset =	Resources.Load<TextAsset>(fullFilePath);
			
			byte[]		dataBytes	=	creditsTextAsset.bytes;
			MemoryStream stream=	new MemoryStream(dataBytes);
			
			XmlSerializer			serialiser =	new XmlSerializer( typeof(CreditsData) );

			this.creditsData = (serialiser.Deserialize( stream ) as CreditsData);
		}

		foreach( CreditsEntry entry in this.creditsData.entries )
		{
			CreateEntryObject( entry );
		}
	}

    GameObject	CreateEntryObject(CreditsEntry entry)
    {
		for( int i = 0; i < this.objectTypes.Length; i++ )
		{
			// The match ignores case; an entry with no matching type is skipped, and each matching
			// type creates its own object.
			if( objectTypes[i].fontName.ToLower() == entry.font_name.ToLower() )
			{
				//create object
				GameObject	entryObject =	GameObject.Instantiate( objectTypes[i].prefab );
	
				if( entryObject == null )
				{
					Debug.Log( "Failed to create credits object of type " + objectTypes[i].fontName );
				}

				Text 	text = entryObject.GetComponent<Text>();

				text.text = entry.text_string;
						
				entryObject.transform.SetParent( entryParent, false );
			}
		} 	

		// Returns null in every case; LoadData ignores the result.
		return null;
    }
}

[System.Serializable]
public	class	CreditsObjectType
{
	public	string		fontName;

	public	GameObject	prefab;
}
