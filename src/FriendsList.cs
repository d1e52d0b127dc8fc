/// <summary>
/// Holds the deserialized Graph API friends response: FriendsList keeps the FacebookFriend array
/// with its paging and summary, and each FacebookFriend exposes its name and picture through
/// ISearchableListItem members. This lets the friend list be searched, sorted and rendered.
/// </summary>
public class FriendsList : IsPrintable{
	public FacebookFriend[] data;
	public FacebookFriendPage paging;
	public FacebookFriendsSummary summary;
}

public class FacebookFriend : ISearchableListItem{

	public string name;
	public string id;
	public FacebookPicture picture;

	/// <summary>
	/// The URL array is built on first read and then cached. It uses the response's picture URL
	/// when one is present, otherwise a Graph picture URL built from id, and stays null when
	/// neither exists. The setter ignores assignments.
	/// </summary>
	public string[] imageURLS{
		get{
			if (pictureURL == null) {
				if(picture != null && picture.data != null && !string.IsNullOrEmpty(picture.data.url)){
					pictureURL = new string[]{picture.data.url};
				} else if(!string.IsNullOrEmpty(id)){
					pictureURL = new string[]{"https://graph.facebook.com/" + id + "/picture"};
				}
			}
			return pictureURL;
		}
		set{

		}
	}

	private string[] pictureURL;
	public string SortKey{
		get{
			return name;
		}
		set{
		}
	}

	public string TextKey{
		get{
			return name;
		}
		set{
			name = value;
		}
	}
	
	private string[] texts;
	public string[] Texts{
		get{
			if(texts == null){
				texts = new string[]{name};
			}
			return texts;
		}
		set{
			
		}
	}

	private bool[] selected = new bool[1];
	
	public bool[] Selected{
		get{
			return selected;
		}
		set{
			if(value == null || value.Length < 1){
				return;
			}
			selected[0] = value[0];
		}
	}
	#region ISearchableListItem implementation
	
	public bool[] ButtonOn {
		get;
		set;
	}
	
	public int[] InactiveItems {
		get;
		set;
	}
	#endregion
}

public class FacebookPicture{
	public FacebookPictureData data;
}

public class FacebookFriendPage{
	public string next;
}
