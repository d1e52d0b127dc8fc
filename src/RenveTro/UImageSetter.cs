/*
 * Fills UGUI Image and RawImage components with assets looked up by name, and rebinds those
 * components to objects under a given GameObject. SetupGeneralImages runs at Start, in edit mode
 * as well, and asks each ReferencedImage to apply its sprite and texture. A ReferencedImage uses
 * its name as the asset key for AssetBundlesTextureManager and keeps separate Image and RawImage
 * arrays. To rebuild those arrays it wraps each one in a short-lived ImageSetter. That setter
 * either collects the children whose GameObject name equals a listed name or swaps each stored
 * reference for the closest-named child.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace RenveTro
{

	[ExecuteInEditMode]
	public class SetupGeneralImages : MonoBehaviour
	{
		public ReferencedImage[] imagesToSet;

		/// <summary>
		/// When false, Start applies nothing, whatever each entry's own isSetActive says.
		/// </summary>
		public bool setAllEnabled = true;
		
		private void Start()
		{
			SetupImages();
		}

		private void SetupImages()
		{
			if( !setAllEnabled )
			{
				return;
			}

			if( !HasImages() )
			{
				return;
			}

			for (int i = 0; i < imagesToSet.Length; i++) 
			{
				imagesToSet[i].SetImagesWithContent();
			}
		}
		
		private bool HasImages()
		{
			if( imagesToSet == null || imagesToSet.Length < 1 )
			{
				ULogger.Error().Invoke( "imagesToSet is null or empty." );
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// atm only MaskableGraphic is used with Images// rawimages.
	/// 
	/// UGUI Image and RawImage
	/// 
	/// </summary>
	[System.Serializable]
	public class ImageSetter<T> where T : MaskableGraphic
	{
		/// <summary>
		/// Holds the very array passed to the constructor until SetImageRefsByTheirGameObjectName
		/// replaces it with a new one.
		/// </summary>
		public T[] imageRefs;

		public ImageSetter( T[] imageList )
		{
			imageRefs = imageList;
		}

		public HashSet<string> SetImageRefsByTheirGameObjectName( GameObject go, string[] gameObjectsRefsToReplace )
		{
			// GetComponentsInChildren includes go itself and skips inactive objects, so an
			// inactive target counts as not found.
			var imageObjs = go.GetComponentsInChildren<T>();

			if( imageObjs == null )
			{
				ULogger.Error().Invoke( "No existing Images were found in GameObject!" );
				return null;
			}

			if( gameObjectsRefsToReplace == null || gameObjectsRefsToReplace.Length < 1 )
			{
				ULogger.Error().Invoke( "No existing gameObjectsRefsToReplace were named!" );
				return null;
			}

			var list = new List<T>();

			var goRefs = new HashSet<string>();
			
			foreach (var imgObj in imageObjs) 
			{
				var imgObjName = imgObj.gameObject.name;
				// Matching is exact and case-sensitive on the GameObject name; a name listed twice
				// adds the same component twice, while goRefs records each found name once.
				foreach (var goRefToReplace in gameObjectsRefsToReplace) 
				{
					if( string.Compare( goRefToReplace, imgObjName ) == 0  )
					{
						list.Add( imgObj );
						if( !goRefs.Contains( goRefToReplace ) )
						{
							goRefs.Add( goRefToReplace );
						}
					}
				}
			}

			for (int i = 0; i < gameObjectsRefsToReplace.Length; i++) 
			{
				if( !goRefs.Contains( gameObjectsRefsToReplace[ i ] ) )
				{
					ULogger.Info().Invoke( "You were looking for a game object which was never found! It might have been removed or renamed or it is inactive! " + gameObjectsRefsToReplace[ i ] );
				}
			}

			// Replaces the previous references outright, so references not matched this time are
			// dropped.
			imageRefs = list.ToArray();

			return goRefs;
		}

		public void ReplaceImageRefs( GameObject go )
		{
			if( !HasImages() )
			{
				return;
			}

			var imageObjs = go.GetComponentsInChildren<T>();
			
			if( imageObjs == null )
			{
				ULogger.Error().Invoke( "No existing Images were found in GameObject!" );
				return;
			}

			// For each stored reference, the shortest child name that contains the stored name
			// wins, the first found among equal lengths; with stored name Icon and children
			// IconBig then Icon, IconBig is taken (7) and then replaced by Icon (4). A reference
			// with no match stays as it was.
			for ( int i = 0; i < imageRefs.Length; i++ ) 
			{
				int characterMatched = 0;
				var refName = imageRefs[ i ].name;
				if( string.IsNullOrEmpty( refName ) )
				{
					continue;
				}
			
				for (int j = 0; j < imageObjs.Length; j++) 
				{
					if( imageObjs[ j ].name.Contains( refName ) )
					{
						if( characterMatched < 1 || imageObjs[ j ].name.Length < characterMatched )
						{
							characterMatched = imageObjs[ j ].name.Length;
							imageRefs[ i ] = imageObjs[ j ];
						}
					}
				}
			}
		}
		
		private bool HasImages()
		{
			if( imageRefs == null || imageRefs.Length < 1)
			{
				ULogger.Info().Invoke( "imageRefs is null or empty. Image Type=" + GetType() );
				return false;
			}
			
			return true;
		}
	}

	[System.Serializable]
	public class ReferencedImage
	{
		/// <summary>
		/// Asset key for both the sprite and the texture lookups; an empty name stops setting and
		/// rebinding with an error log.
		/// </summary>
		public string name;
		public string[] nameOfGameObjects;

		public Image[] imageRefs;
		public RawImage[] rawImageRefs;

		public bool isSetActive = true;

		public void SetImagesWithContent()
		{
			if( !isSetActive )
			{
				return;
			}
			SetImages();
			SetRawImages();
		}

		public void SetImagesReferences( GameObject go )
		{
			SetImagesRefs( go );
		}

		public void ReplaceImageRefs( GameObject go )
		{
			ReplaceImages( go );
		}

		public void ClearImageContent()
		{
			if( imageRefs != null )
			{
				for (int i = 0; i < imageRefs.Length; i++)
				{
					imageRefs[ i ].sprite = null;
				}
			}
			
			if( rawImageRefs != null )
			{
				for (int i = 0; i < rawImageRefs.Length; i++)
				{
					rawImageRefs[ i ].texture = null;
				}
			}
		}
		
		private void SetImages()
		{
			if( !HasImages() )
			{
				return;
			}
			
			// A missing sprite leaves the Images untouched rather than clearing them.
			Sprite spriteAsset = AssetBundlesTextureManager.GetSpriteAssetByName( name );
			if( spriteAsset == null )
			{
				ULogger.Error().Invoke( "Sprite for '" + name + "' was missing!" );
				return;
			}
			
			for (int i = 0; i < imageRefs.Length; i++)
			{
				imageRefs[ i ].sprite = spriteAsset;
			}
		}

		private void SetRawImages()
		{
			if( !HasRawImages() )
			{
				return;
			}
			
			var textureAsset = AssetBundlesTextureManager.GetImageAssetByName( name );
			if( textureAsset == null )
			{
				ULogger.Error().Invoke( "Texture for '" + name + "' was missing!" );
				return;
			}

			for (int i = 0; i < rawImageRefs.Length; i++)
			{
				rawImageRefs[ i ].texture = textureAsset;
			}
		}

		private void SetImagesRefs( GameObject go )
		{
			if( !IsNamed() )
			{
				return;
			}

			var imgSetter = new ImageSetter<Image>( imageRefs );
			var reImgNames = imgSetter.SetImageRefsByTheirGameObjectName( go, nameOfGameObjects );
			// Read back because the setter built a new array.
			imageRefs = imgSetter.imageRefs;
			
			var rawImgSetter = new ImageSetter<RawImage>( rawImageRefs );
			var rawImgNames = rawImgSetter.SetImageRefsByTheirGameObjectName( go, nameOfGameObjects );
			rawImageRefs = rawImgSetter.imageRefs;

			// A name is reported only when neither the Image nor the RawImage pass found it, and
			// Debug.Break then pauses the editor.
			foreach (string gameObjectName in nameOfGameObjects) 
			{
				if( !reImgNames.Contains( gameObjectName ) && !rawImgNames.Contains( gameObjectName ) )
				{
					ULogger.Error().Invoke( "You were looking for a game object which was never found! It might have been removed or renamed or it is inactive! " + gameObjectName );
					Debug.Break();
				}
			}
		}

		private void ReplaceImages( GameObject go )
		{
			if( !IsNamed() )
			{
				return;
			}
			
			// No read-back is needed here: ReplaceImageRefs writes into the same array instance
			// that imageRefs holds.
			var imgSetter = new ImageSetter<Image>( imageRefs );
			imgSetter.ReplaceImageRefs( go ); //if GO exists -> these Images inherit the name from GO and all data set will persist!
			
			var rawImgSetter = new ImageSetter<RawImage>( rawImageRefs );
			rawImgSetter.ReplaceImageRefs( go ); //if GO exists -> these Images inherit the name from GO and all data set will persist!

		}
		
		private bool IsNamed()
		{
			if( string.IsNullOrEmpty( name ) )
			{
				ULogger.Error().Invoke( "ReferencedImage has empty name. Can not set images!" );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both HasImages and HasRawImages log the empty-name error, so SetImagesWithContent
		/// reports it twice for one entry.
		/// </summary>
		private bool HasImages()
		{
			if( string.IsNullOrEmpty( name ) )
			{
				ULogger.Error().Invoke( "ReferencedImage has empty name. Can not set images!" );
				return false;
			}
			
			if( imageRefs == null || imageRefs.Length < 1)
			{
				return false;
			}
			
			return true;
		}
		
		private bool HasRawImages()
		{
			if( string.IsNullOrEmpty( name ) )
			{
				ULogger.Error().Invoke( "ReferencedImage has empty name. Can not set images!" );
				return false;
			}
			
			if( rawImageRefs == null || rawImageRefs.Length < 1)
			{
				return false;
			}
			
			return true;
		}
	}

}
