/*
 * Loads downloaded game assets from the persistent asset folder and keeps the reusable ones in
 * per-kind dictionaries until an unload method frees them. Relative paths pass through
 * DocumentFile to become file paths. Images go through CreateTextureFromMemory and sprites wrap
 * those textures. Bundles are opened once through KeptBundle, and their prefab is read by file
 * name. The panel builders instantiate a bundle's prefab and attach PetPanel and Pet to it.
 * Anything not kept belongs to the caller, while kept items stay shared until UnloadPet,
 * UnloadGods, UnloadSmallIcon and the other unload methods destroy them and clear their entries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameEngine_Pet;

/// <summary>
/// Loads the downloaded assets (pet, god, companion and event spines, icons, images, fonts and json
/// files) from the asset folder, keeps what it loaded by kind and unloads each kind on request.
/// Paths starting with "/" are relative to Config.PersistentAssetsDirectory; a missing file gives null.
/// </summary>
public static class AssetsManager
{
	/// <summary>
	/// Null until Create runs; HasAssetDict and IsAssetExistFromHash answer false until then.
	/// </summary>
	static Dictionary<string, string> assetDict;

	/// <summary>
	/// Each dictionary owns the bundles it holds; the Unload methods unload them and remove their
	/// keys.
	/// </summary>
	static readonly Dictionary<string, AssetBundle> pets = new Dictionary<string, AssetBundle>();
	static readonly Dictionary<string, AssetBundle> petBGs = new Dictionary<string, AssetBundle>();
	static readonly Dictionary<string, AssetBundle> petCGs = new Dictionary<string, AssetBundle>();
	static readonly Dictionary<string, AssetBundle> gods = new Dictionary<string, AssetBundle>();
	static readonly Dictionary<string, AssetBundle> spines = new Dictionary<string, AssetBundle>();

	static readonly Dictionary<string, Texture2D> smallIcons = new Dictionary<string, Texture2D>();
	static readonly Dictionary<string, Texture2D> teamIcons = new Dictionary<string, Texture2D>();
	static readonly Dictionary<string, Texture2D> bigIcons = new Dictionary<string, Texture2D>();
	static readonly Dictionary<string, Texture2D> godTextures = new Dictionary<string, Texture2D>();
	/// <summary>
	/// A list rather than a dictionary: each map load adds a new texture, even when the same path
	/// is loaded twice, and UnloadMap destroys them all.
	/// </summary>
	static readonly List<Texture2D> maps = new List<Texture2D>();
	/// <summary>
	/// Filled only by CreateSpriteFromDocumentPath with keep, guild icons included, and emptied by
	/// UnloadSmallIcon.
	/// </summary>
	static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

	#region Asset list

	/// <summary>Reads the list of assets shipped with the app (file name to md5).</summary>
	public static void Create()
	{
		// Runs once; after that, even an empty dictionary stops it from reading again.
		if (assetDict != null)
			return;
		TextAsset list = Resources.Load<TextAsset>("assets");
		// Without the "assets" resource the dictionary is empty, so HasAssetDict stays false.
		assetDict = list != null ? LitJson.JsonMapper.ToObject<Dictionary<string, string>>(list.text) : new Dictionary<string, string>();
	}

	public static bool HasAssetDict()
	{
		return assetDict != null && assetDict.Count > 0;
	}

	public static bool IsAssetExistFromHash(string filename, string md5)
	{
		string hash;
		return assetDict != null && assetDict.TryGetValue(filename, out hash) && hash == md5;
	}

	#endregion

	#region Files

	// A url (from ImageLoader) maps to its last folder and file name, where SaveImageToDisk keeps it.
	static string DocumentFile(string path)
	{
		if (path.Contains("://"))
		{
			// A URL keeps only its last folder and file name: one ending in ".../icons/a.png"
			// becomes {folder}/icons/a.png, matching SaveImageToDisk(texture, "icons", "a.png").
			string fileName = path.Substring(path.LastIndexOf("/") + 1);
			string lastPath = path.Substring(0, path.LastIndexOf("/"));
			return Config.PersistentAssetsDirectory + "/" + lastPath.Substring(lastPath.LastIndexOf("/") + 1) + "/" + fileName;
		}
		// "pets/x.png" and "/pets/x.png" resolve to the same file.
		return Config.PersistentAssetsDirectory + (path.StartsWith("/") ? path : "/" + path);
	}

	public static string LoadJson(string path)
	{
		// Takes a full file path, not one relative to the asset folder. A missing file gives an
		// empty string, whereas the encrypted variant below gives null.
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	public static string LoadEncryptedJsonFile(string path, string key, string iv)
	{
		return File.Exists(path) ? ThreadSave.GetValue(File.ReadAllText(path), key, iv) : null;
	}

	public static AssetBundle LoadBundle(string path)
	{
		if (!File.Exists(path))
			return null;
		// Reads the whole file into memory before opening it as a bundle.
		return AssetBundle.LoadFromMemory(File.ReadAllBytes(path));
	}

	public static void SaveImageToDisk(Texture2D texture, string folderName, string fileName)
	{
		string folder = Config.PersistentAssetsDirectory + "/" + folderName;
		if (!Directory.Exists(folder))
			Directory.CreateDirectory(folder);
		// An existing file of the same name is overwritten, and the bytes are PNG whatever
		// extension fileName has.
		File.WriteAllBytes(folder + "/" + fileName, texture.EncodeToPNG());
	}

	#endregion

	#region Textures and sprites

	public static Texture2D CreateTextureFromMemory(byte[] bytes, TextureWrapMode wrap = TextureWrapMode.Clamp, FilterMode filter = FilterMode.Bilinear, int aniso = 4)
	{
		if (bytes == null || bytes.Length == 0)
			return null;
		// LoadImage resizes the 2x2 texture to the image's size. When decoding fails, the texture
		// is destroyed so that it is not left behind.
		Texture2D texture = new Texture2D(2, 2);
		if (!texture.LoadImage(bytes))
		{
			UnityEngine.Object.Destroy(texture);
			return null;
		}
		texture.wrapMode = wrap;
		texture.filterMode = filter;
		return texture;
	}

	/// <summary>
	/// A new texture of an image of the asset folder, owned by the caller; the chapter and world
	/// map images ("/map/") are also listed so that UnloadMap frees them.
	/// </summary>
	public static Texture2D CreateTextureFromDocumentPath(string path, TextureWrapMode wrap = TextureWrapMode.Clamp, FilterMode filter = FilterMode.Bilinear, int aniso = 4)
	{
		if (string.IsNullOrEmpty(path))
			return null;
		string file = DocumentFile(path);
		Texture2D texture = File.Exists(file) ? CreateTextureFromMemory(File.ReadAllBytes(file), wrap, filter, aniso) : null;
		if (texture != null)
		{
			texture.name = Path.GetFileNameWithoutExtension(file);
			// The test is on the path as given, so only paths written with the leading "/map/" are
			// listed.
			if (path.StartsWith("/map/"))
				maps.Add(texture);
		}
		return texture;
	}

	public static Sprite CreateSpriteFromTexture(Texture2D texture)
	{
		if (texture == null)
			return null;
		return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}

	/// <summary>With keep, the sprite is kept by path and given again until UnloadSmallIcon.</summary>
	public static Sprite CreateSpriteFromDocumentPath(string path, bool keep = false)
	{
		if (string.IsNullOrEmpty(path))
			return null;
		Sprite sprite;
		// Unity's bool conversion of a destroyed sprite is false, so a kept sprite that was
		// destroyed is loaded again. Without keep, every call creates a new sprite that the cache
		// never sees.
		if (keep && sprites.TryGetValue(path, out sprite) && sprite)
			return sprite;
		string file = DocumentFile(path);
		sprite = File.Exists(file) ? CreateSpriteFromTexture(CreateTextureFromMemory(File.ReadAllBytes(file))) : null;
		if (keep && sprite != null)
			sprites[path] = sprite;
		return sprite;
	}

	// A texture of one kind, kept under key when keep is set.
	static Texture2D LoadTexture(Dictionary<string, Texture2D> kept, string key, string path, bool keep)
	{
		Texture2D texture;
		// The kept texture is returned even when keep is false. A caller that asks without keep
		// can therefore get a shared texture, which it must not destroy.
		if (kept.TryGetValue(key, out texture) && texture)
			return texture;
		string file = DocumentFile(path);
		texture = File.Exists(file) ? CreateTextureFromMemory(File.ReadAllBytes(file)) : null;
		if (keep && texture != null)
			kept[key] = texture;
		return texture;
	}

	public static Texture2D CreatePetIconSpriteWithPetId(string petId, int star = -1, bool keep = false)
	{
		// For petId "12", this reads "/pets/Pet12/Pet12_Icon.png" and keeps it under "12" in
		// smallIcons.
		return LoadTexture(smallIcons, petId, string.Format("/pets/Pet{0}/Pet{0}_Icon.png", petId), keep);
	}

	public static Texture2D CreatePetTeamTextureWithPetId(string petId, int star = -1, bool keep = false)
	{
		return LoadTexture(teamIcons, petId, string.Format("/pets/Pet{0}/Pet{0}_Team.png", petId), keep);
	}

	public static Texture2D CreatePetBigIconSpriteWithPetId(string petId, int star = -1, bool keep = false)
	{
		return LoadTexture(bigIcons, petId, string.Format("/pets/Pet{0}/Pet{0}_Big.png", petId), keep);
	}

	public static void PreloadBigIconSprite(string petId, int star)
	{
		CreatePetBigIconSpriteWithPetId(petId, star, true);
	}

	public static Texture2D CreatePetAlbumSpriteWithPetId(string petId, int star = -1, bool keep = false)
	{
		// Albums share bigIcons under "{petId}_Album", so UnloadBigIcon(petId) frees both the big
		// icon and the album.
		return LoadTexture(bigIcons, petId + "_Album", string.Format("/pets/Pet{0}/Pet{0}_Album.png", petId), keep);
	}

	public static Texture2D CreatePetCgIconSprite(string petId, string cgId)
	{
		// Not kept: each call returns a new texture that the caller owns.
		return CreateTextureFromMemory(ReadDocument(string.Format("/pet_event/CGIcon/Pet{0}/Pet{0}_EventAlbum_{1}.png", petId, cgId)));
	}

	public static Texture2D CreateCompanionAlbumIconWithId(string companionId)
	{
		return CreateTextureFromMemory(ReadDocument(string.Format("/companion/Companion{0}/Companion{0}_Album.png", companionId)));
	}

	public static Texture2D CreateGodIconTexture(string petId)
	{
		// Always kept, under "{petId}_Icon", until UnloadGod or UnloadGods.
		return LoadTexture(godTextures, petId + "_Icon", string.Format("/pet_gods/PetGod{0}/Icon.png", petId), true);
	}

	public static Sprite CreateGodIconSpriteWithPetId(string petId)
	{
		// Every call wraps the shared kept texture in a new Sprite.
		return string.IsNullOrEmpty(petId) ? null : CreateSpriteFromTexture(CreateGodIconTexture(petId));
	}

	public static Sprite CreateGodBannerSpriteWithPetId(string petId)
	{
		return CreateSpriteFromTexture(LoadTexture(godTextures, petId + "_Banner", string.Format("/pet_gods/PetGod{0}/Banner.png", petId), true));
	}

	public static Texture2D CreateSkillIconTextureWithIconId(string iconId)
	{
		return CreateTextureFromMemory(ReadDocument(string.Format("/skill/icon/{0}.png", iconId)));
	}

	public static Sprite CreateSkillIconSpriteWithIconId(string iconId)
	{
		return CreateSpriteFromTexture(CreateSkillIconTextureWithIconId(iconId));
	}

	public static Texture2D CreateBuffIconTexture(string iconId)
	{
		return CreateTextureFromMemory(ReadDocument(string.Format("/skill/buff/{0}.png", iconId)));
	}

	public static Sprite CreateGuildIconSpriteWithGuildIconId(string iconId)
	{
		return CreateSpriteFromDocumentPath(string.Format("/guild/icon/{0}.png", iconId), true);
	}

	static byte[] ReadDocument(string path)
	{
		string file = DocumentFile(path);
		return File.Exists(file) ? File.ReadAllBytes(file) : null;
	}

	public static Font GetFontFromCache(string fontName)
	{
		Font font;
		if (!fonts.TryGetValue(fontName, out font) || !font)
		{
			// A font that fails to load is not cached, so the next call tries Resources.Load
			// again.
			font = Resources.Load<Font>("Fonts/" + fontName);
			if (font != null)
				fonts[fontName] = font;
		}
		return font;
	}

	#endregion

	#region Bundles and prefabs

	// The bundle of key in kept, opened once (Unity refuses a bundle that is already open).
	static AssetBundle KeptBundle(Dictionary<string, AssetBundle> kept, string key, string path)
	{
		AssetBundle bundle;
		if (kept.TryGetValue(key, out bundle) && bundle)
			return bundle;
		bundle = LoadBundle(DocumentFile(path));
		if (bundle != null)
			kept[key] = bundle;
		return bundle;
	}

	// The prefab a bundle holds under the bundle's lowercased file name ("Pet12.unity3d" holds "pet12.prefab").
	static GameObject PrefabOf(AssetBundle bundle, string path)
	{
		if (bundle == null)
			return null;
		return bundle.LoadAsset<GameObject>(Path.GetFileNameWithoutExtension(path).ToLower() + ".prefab");
	}

	static GameObject LoadSpine(string path)
	{
		// Spines are keyed by their full path, so different events or companions never share an
		// entry.
		return PrefabOf(KeptBundle(spines, path, path), path);
	}

	static string PetBundlePath(string petId)
	{
		return string.Format("/pets/Pet{0}/Pet{0}.unity3d", petId);
	}

	static string GodBundlePath(string petId)
	{
		return string.Format("/pet_gods/PetGod{0}/PetGod{0}.unity3d", petId);
	}

	public static AssetBundle LoadPet(string petId)
	{
		return KeptBundle(pets, petId, PetBundlePath(petId));
	}

	public static AssetBundle LoadPetBundleWithSkeletonId(string skeletonId)
	{
		return LoadPet(skeletonId);
	}

	public static GameObject LoadPetCGSpine(string petId, string cgId)
	{
		string path = string.Format("/pet_event/CG/Pet{0}/Pet{0}_CG{1}.unity3d", petId, cgId);
		// The key "{petId}_{cgId}" is the form UnloadPetCGSpine matches by prefix.
		return PrefabOf(KeptBundle(petCGs, petId + "_" + cgId, path), path);
	}

	public static GameObject LoadCompanionSpine(string companionId)
	{
		return LoadSpine(string.Format("/companion/Companion{0}/Companion{0}.unity3d", companionId));
	}

	public static GameObject LoadEventPetSpine(string eventId)
	{
		return LoadSpine(string.Format("/pet_event/Event_{0}/EventPet.unity3d", eventId));
	}

	public static GameObject LoadEventMoraTextSpine(string eventId)
	{
		return LoadSpine(string.Format("/pet_event/Event_{0}/EventText.unity3d", eventId));
	}

	public static GameObject LoadEventButtonSpine(string eventId)
	{
		return LoadSpine(string.Format("/pet_event/Event_{0}/EventButton.unity3d", eventId));
	}

	public static GameObject LoadCarnivalButtonSpine(string eventId)
	{
		return LoadSpine(string.Format("/carnival/Carnival_{0}/CarnivalButton.unity3d", eventId));
	}

	public static GameObject LoadGaChaEvenyButtonSpine(string eventId)
	{
		return LoadSpine(string.Format("/gacha_event/Event_{0}/GachaButton.unity3d", eventId));
	}

	public static GameObject LoadLSkillEffectAssetWithName(string name)
	{
		return Resources.Load<GameObject>("Prefabs/Effects/" + name);
	}

	public static GameObject LoadLBuffEffectAssetWithName(string name)
	{
		return Resources.Load<GameObject>("Prefabs/Effects/Buff/" + name);
	}

	public static GameObject GetNGUI(string name)
	{
		return Resources.Load<GameObject>("Prefabs/Common/" + name);
	}

	/// <summary>
	/// Adds a copy of the NGUI prefab named after T under parent for each entry of idList, passing
	/// it with getData's value for that position to update; with perFrame one copy is added a frame.
	/// </summary>
	public static IEnumerator DistributeAddAssets<T>(GameObject parent, List<int> idList, Func<List<int>, int, object> getData, Action<GameObject, object> update, bool perFrame) where T : Component
	{
		// The prefab is found by the type's name: with T named Foo, this loads
		// "Prefabs/Common/Foo". It is a coroutine, so nothing happens until a caller runs it, for
		// example with StartCoroutine. Without perFrame, every copy is added in a single step.
		GameObject prefab = GetNGUI(typeof(T).Name);
		for (int i = 0; i < idList.Count; i++)
		{
			GameObject go = NGUITools.AddChild(parent, prefab);
			// T is added only if the prefab lacks it, so update always finds the component.
			go.AddMissingComponent<T>();
			// getData receives the whole list and the index, so the value can depend on
			// neighbouring ids.
			update(go, getData(idList, i));
			if (perFrame)
				yield return null;
		}
	}

	// A pet panel made the way the pages make one: the prefab's "PetBody" child gets the Pet, whose
	// skeleton is the "SkeletonAnimation" child.
	static PetPanel CreatePanel(GameObject prefab, GameObject parent, string petId)
	{
		if (prefab == null)
			return null;
		GameObject panelObject = (GameObject)UnityEngine.Object.Instantiate(prefab);
		panelObject.transform.parent = parent.transform;
		panelObject.transform.localPosition = Vector3.zero;
		panelObject.transform.localScale = Vector3.one;
		// Activated even if the prefab was saved inactive.
		panelObject.SetActive(true);

		PetPanel panel = panelObject.AddComponent<PetPanel>();
		panel.petId = petId;
		// The prefab must have a child named PetBody; without one, Find returns null and this line
		// throws.
		panel._petObject = panelObject.transform.Find("PetBody").gameObject;
		Pet pet = panel._petObject.AddComponent<Pet>();
		Transform skeleton = panel._petObject.transform.Find("SkeletonAnimation");
		// The skeleton is optional; when it is missing, SkeletonAnim stays unset.
		if (skeleton != null)
			pet.SkeletonAnim = skeleton.GetComponent<SkeletonAnimation>();
		return panel;
	}

	/// <summary>Builds the pet's panel under parent and gives it to result at once; null without the pet's bundle.</summary>
	public static PetPanel CreatePetPanelObject(PetSerializedData_v2 petData, GameObject parent, Action<PetPanel> result)
	{
		string path = PetBundlePath(petData.pet_id);
		PetPanel panel = CreatePanel(PrefabOf(LoadPet(petData.pet_id), path), parent, petData.pet_id);
		// result runs synchronously, before the method returns, and only for a built panel.
		if (panel != null)
			result(panel);
		return panel;
	}

	public static PetPanel CreateGodPanelObject(GodSerializedData godData, bool isPlayer, GameObject parent, Action<PetPanel> result)
	{
		string path = GodBundlePath(godData.pet_id);
		PetPanel panel = CreatePanel(PrefabOf(KeptBundle(gods, godData.pet_id, path), path), parent, godData.pet_id);
		if (panel != null)
		{
			// God data and the player flag are set before result sees the panel.
			panel.PetObj.GodData = godData;
			panel.setIsPlayer(isPlayer);
			result(panel);
		}
		return panel;
	}

	/// <summary>The pet's large animated background (card art) under parent.</summary>
	public static void CreatePetAnimationSpine(string petId, GameObject parent, out PetPanel panel)
	{
		string path = string.Format("/pets/Pet{0}/Pet{0}_BG.unity3d", petId);
		panel = CreatePanel(PrefabOf(KeptBundle(petBGs, petId, path), path), parent, petId);
	}

	public static void CreateGodDetialAnimationSpine(GodBaseInfo god, GameObject parent, out PetPanel panel)
	{
		string path = GodBundlePath(god.pet_id);
		// This uses the same gods bundle as CreateGodPanelObject, so one open bundle serves both.
		panel = CreatePanel(PrefabOf(KeptBundle(gods, god.pet_id, path), path), parent, god.pet_id);
	}

	#endregion

	#region Unloading

	static void Unload(Dictionary<string, AssetBundle> kept, string key)
	{
		AssetBundle bundle;
		if (kept.TryGetValue(key, out bundle))
		{
			if (bundle)
				bundle.Unload(true);
			// The key is removed even when the bundle was already destroyed.
			kept.Remove(key);
		}
	}

	static void Unload(Dictionary<string, AssetBundle> kept)
	{
		foreach (AssetBundle bundle in kept.Values)
			if (bundle)
				bundle.Unload(true);
		// The collection is cleared after the loop, because changing a dictionary while iterating
		// over it throws.
		kept.Clear();
	}

	static void Unload<T>(Dictionary<string, T> kept, string key) where T : UnityEngine.Object
	{
		T asset;
		if (kept.TryGetValue(key, out asset))
		{
			if (asset)
				UnityEngine.Object.Destroy(asset);
			kept.Remove(key);
		}
	}

	static void Unload<T>(Dictionary<string, T> kept) where T : UnityEngine.Object
	{
		foreach (T asset in kept.Values)
			if (asset)
				UnityEngine.Object.Destroy(asset);
		kept.Clear();
	}

	public static void UnloadPet(string petId)
	{
		Unload(pets, petId);
	}

	public static void UnloadPets()
	{
		Unload(pets);
	}

	public static void UnloadSpine(string petId)
	{
		Unload(pets, petId);
	}

	public static void UnloadPetBG(string petId)
	{
		Unload(petBGs, petId);
	}

	public static void UnloadPetCGSpine(string petId)
	{
		// The keys are copied first because Unload removes entries during the loop. The "_" in the
		// prefix keeps petId "1" from matching "12_3".
		foreach (string key in new List<string>(petCGs.Keys))
			if (key.StartsWith(petId + "_"))
				Unload(petCGs, key);
	}

	public static void UnloadGod(string petId)
	{
		Unload(gods, petId);
		// The god's textures use the same keys that CreateGodIconTexture and
		// CreateGodBannerSpriteWithPetId store them under.
		Unload(godTextures, petId + "_Icon");
		Unload(godTextures, petId + "_Banner");
	}

	public static void UnloadGods()
	{
		Unload(gods);
		Unload(godTextures);
	}

	public static void UnloadTeamIcon(string petId = null)
	{
		// A null id frees every team icon; any other id frees only that one.
		if (petId == null)
			Unload(teamIcons);
		else
			Unload(teamIcons, petId);
	}

	public static void UnloadBigIcon(string petId = null)
	{
		if (petId == null)
		{
			Unload(bigIcons);
			return;
		}
		Unload(bigIcons, petId);
		Unload(bigIcons, petId + "_Album");
	}

	public static void UnloadSmallIcon()
	{
		Unload(smallIcons);
		// This also destroys the sprites kept by CreateSpriteFromDocumentPath, guild icons
		// included.
		Unload(sprites);
	}

	public static void UnloadMap()
	{
		foreach (Texture2D texture in maps)
			if (texture)
				UnityEngine.Object.Destroy(texture);
		maps.Clear();
	}

	#endregion
}
