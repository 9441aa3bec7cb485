/*
 * Holds one mod's profile, tags, media and packaged file, and creates or updates it through the
 * ModIO Unity SDK from an editor window. A new instance starts in NewMod. The profile constructor
 * or a LoadExistingMod overload moves it to ExistingMod and copies the remote profile into
 * ProfileDetails, CurrentKvp, the gallery names and the download URL. Upload runs the new-mod
 * pipeline, while UpdateProfile, UpdateMedia and UpdateMod change an existing mod. Each one sets
 * CurrentUploadState and UploadProgressMessage and repaints the window so the UI can follow. Many
 * remote calls retry up to UploadSettings.RetryCount times with an exponential delay between
 * attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Editor-side model of a single mod. Callers read and write its public fields directly, and it
/// shares one ProfileDetails object across every upload step.
/// </summary>
public class ModIoMod{
	/// <summary>
	/// Maps to the category tag names that GetModTypeFromModIoTags reads back. Unknown is the
	/// result when a profile carries none of them.
	/// </summary>
	public enum AvailableAssetTypes{
		Creature, 
		Slab,
		Tile,
		Prop,
		AssetPack,
		Symbiote,
		Unknown
	}

	/// <summary>
	/// Gates loading and uploading. LoadExistingMod(long, window) only runs from NewMod,
	/// FailedNewMod or FailedExistingMod. Upload only proceeds from NewMod or FailedExistingMod.
	/// </summary>
	public enum State{
		NewMod,
		LoadingMod,
		ExistingMod,
		FailedNewMod,
		FailedExistingMod
	}

	/// <summary>
	/// Shared by uploads and DownloadModfile. CanUpload and DownloadModfile refuse to start while
	/// the value is Downloading or Uploading.
	/// </summary>
	public enum UploadState{
		Idle,
		Downloading,
		DownloadingFailed,
		DownloadingSuccess,
		Uploading,
		Failed,
		Success
	}

	/// <summary>
	/// Bit flags looked up per asset type in SupportedCapabilities.
	/// </summary>
	[Flags]
	public enum TypeCapabilities{
		ContentFlags 	= 1 << 0,
		Tags 			= 1 << 1
	}

	/// <summary>
	/// These bit values are cast straight to and from ModIO.MaturityOptions in GetContentFlags,
	/// UploadAsNew and UpdateMod, so they cross the SDK boundary by number.
	/// </summary>
	[Flags]
	public enum MaturityOptions{
		None		= 0,
		Alcohol		= 1 << 0,
		Drugs		= 1 << 1,
		Violence	= 1 << 2,
		Explicit	= 1 << 3
	}

	/// <summary>
	/// Key-value metadata for upload. ConvertTagsToKvp rebuilds it from scratch, and UploadKvps
	/// then appends the version entry.
	/// </summary>
	public List<KeyValuePair<string, string>> Kvp { get; private set; }
	public string ModUrl { get; private set; }
	public State CurrentState { get; private set; }
	public UploadState CurrentUploadState { get; private set; }
	/// <summary>
	/// Non-null only while UploadFile is polling an active upload. The UI can read it to show
	/// progress.
	/// </summary>
	public ModIO.ProgressHandle Progress { get; private set; }

	/// <summary>
	/// Working copy sent to every create, edit and media call. Several methods temporarily null or
	/// swap its fields and restore them afterwards.
	/// </summary>
	public ModIO.ModProfileDetails ProfileDetails;
	/// <summary>
	/// Content-flag GUIDs. ParseContentFlags turns them into category tags and maturity bits, and
	/// ConvertTagsToKvp also writes them as "tag" entries.
	/// </summary>
	public List<NGuid> ContentFlags;
	public List<NGuid> TsTags;
	public List<CustomTag> CustomTags;

	public ModIO.ModfileDetails ModFile;
	/// <summary>
	/// Source path handed to Publisher.PrepareModFiles when UploadFile gets no explicit location.
	/// </summary>
	public string ModFilePath;

	/// <summary>
	/// Metadata last read from or written to the remote mod. UpdateKvp deletes exactly these pairs
	/// before uploading the new ones.
	/// </summary>
	public List<KeyValuePair<string, string>> CurrentKvp;
	public List<string> CurrentCustomTags;
	/// <summary>
	/// Remote gallery file names. AddMedia deletes them when old media is replaced, then overwrites
	/// the list with the new names.
	/// </summary>
	public List<string> CurrentGalleryFileNames;
	public string CurrentModFileUrl;
	public ContentGuid LocalContentId;
	public string CurrentLogoFileName  = "";

	/// <summary>
	/// Chosen by the user before UpdateMedia. Each one left false nulls the matching part of
	/// ProfileDetails so it is not sent.
	/// </summary>
	public bool ShouldUpdateLogo = false;
	public bool ShouldUpdateMedia = false;
	/// <summary>
	/// Local image paths. PrepareGalleryImages loads them into ProfileDetails.images just before a
	/// media upload.
	/// </summary>
	public List<string> NewGalleryFiles;
	public AvailableAssetTypes AssetType;

	// The capabilities of each asset type
	public static Dictionary<AvailableAssetTypes, TypeCapabilities> SupportedCapabilities = new Dictionary<AvailableAssetTypes, TypeCapabilities>(){
		{AvailableAssetTypes.Creature, TypeCapabilities.ContentFlags | TypeCapabilities.Tags},
		{AvailableAssetTypes.Slab, 0}
	};

	public string UploadProgressMessage;
	/// <summary>
	/// Created lazily on the first DownloadModfile call and reused for later downloads.
	/// </summary>
	private HttpClient _downloadClient;
	private ICSharpCode.SharpZipLib.Zip.ZipFile _zipFile;
	/// <summary>
	/// Reused for every download and returned to the caller. A later DownloadModfile call empties
	/// and refills the same stream the previous caller received.
	/// </summary>
	private Stream _dataStream;

	/// <summary>
	/// New-mod setup. The LiveAPI community option is OR-ed onto the default options, and all lists
	/// start empty so later loops and Adds need no null checks.
	/// </summary>
	public ModIoMod(){
		CurrentState = State.NewMod;
		ProfileDetails = new ModIO.ModProfileDetails();
		ProfileDetails.communityOptions |= ModIO.CommunityOptions.LiveAPI;
		ModFile = new ModIO.ModfileDetails();
		Kvp = new List<KeyValuePair<string, string>>();

		ContentFlags = new List<NGuid>();
		TsTags = new List<NGuid>();
		CustomTags = new List<CustomTag>();

		UploadProgressMessage = "";
		Progress = null;

		NewGalleryFiles = new List<string>();
	}

	/// <summary>
	/// Existing-mod setup. CurrentState is assigned directly instead of through SwitchState, so
	/// ExportTemplate's update version and changelog are not applied here.
	/// </summary>
	public ModIoMod(ModIO.ModProfile profile, EditorWindow window){
		CurrentState = State.ExistingMod;
		ProfileDetails = new ModIO.ModProfileDetails();
		ModFile = new ModIO.ModfileDetails();
		Kvp = new List<KeyValuePair<string, string>>();

		ContentFlags = new List<NGuid>();
		TsTags = new List<NGuid>();
		CustomTags = new List<CustomTag>();

		UploadProgressMessage = "";
		Progress = null;

		NewGalleryFiles = new List<string>();

		ProfileDetails.modId = profile.id;
		ProfileDetails.communityOptions = profile.communityOptions;

		//If we're using ModIO tools to edit an existing mod, we want to inherit the category tags if it has them
		AssetType = GetModTypeFromModIoTags(profile);

		// LoadExistingModData repaints the given window, so it must not be null here.
		LoadExistingModData(profile, window);

		// Version and changelog are taken from the profile's current modfile after the data load,
		// so they reflect what is already published.
		ModFile.version = profile.modfile.version;
		ModFile.changelog = profile.modfile.changelog;
	}

	/// <summary>
	/// Converts remote tag strings back into flag GUIDs. A null array returns null rather than an
	/// empty list. The category names are skipped, and any GUID found in Tags.CapabilityFlags is
	/// dropped, so only the remaining flags are returned.
	/// </summary>
	private static List<NGuid> GetFlagsFromModIoTags(string[] tags){
		if(tags == null){
			return null;
		}

		var capabilityList = new List<NGuid>();

		foreach(string tag in tags){
			//Ignore category tags that we set
			if(tag == "Creature" ||
			   tag == "Symbiote" ||
			   tag == "Slab" ||
			   tag == "Tile" ||
			   tag == "Prop" ||
			   tag == "AssetPack") {
					continue;
			}

			// Every tag other than the category names must be a Base32-encoded GUID. Any
			// other value makes FromBase32String fail and the exception
			// propagates to the caller.
			var flag = new NGuid(Base32.FromBase32String(tag));

			// CapabilityFlags entries are left out of the result, so only tags not listed there
			// come back as content flags.
			if(!Tags.CapabilityFlags.ContainsKey(flag)){
				capabilityList.Add(flag);
			}
		}

		return capabilityList;
	}

	/// <summary>
	/// The first category name in tag order wins. For tags ["abc", "Prop", "Creature"] the result
	/// is Prop, and a profile with none of the six names gives Unknown.
	/// </summary>
	private static AvailableAssetTypes GetModTypeFromModIoTags(ModIO.ModProfile profile){
		foreach(var tag in profile.tags){
			if(tag == "Creature"){
				return AvailableAssetTypes.Creature;
			}
			else if(tag == "Tile"){
				return AvailableAssetTypes.Tile;
			}
			else if(tag == "Prop"){
				return AvailableAssetTypes.Prop;
			}
			else if(tag == "AssetPack"){
				return AvailableAssetTypes.AssetPack;
			}
			else if(tag == "Slab"){
				return AvailableAssetTypes.Slab;
			}
			else if(tag == "Symbiote"){
				return AvailableAssetTypes.Symbiote;
			}
		}

		return AvailableAssetTypes.Unknown;
	}

	//Legacy function for converting binary maturity options to NGuids
	private static List<NGuid> GetFlagsFromMaturity(MaturityOptions maturity){
		// The output order is fixed by these checks. For example, Alcohol | Violence (value 5)
		// yields [MATURE_ALCOHOL, MATURE_VIOLENCE], and None yields an empty list.
		var capabilityList = new List<NGuid>();
	
		if(maturity.HasFlag(MaturityOptions.Alcohol)){
			capabilityList.Add(Tags.MATURE_ALCOHOL);
		}
		if(maturity.HasFlag(MaturityOptions.Drugs)){
			capabilityList.Add(Tags.MATURE_DRUGS);
		}
		if(maturity.HasFlag(MaturityOptions.Violence)){
			capabilityList.Add(Tags.MATURE_VIOLENCE);
		}
		if(maturity.HasFlag(MaturityOptions.Explicit)){
			capabilityList.Add(Tags.MATURE_NUDE);
		}

		return capabilityList;
	}


	/// <summary>
	/// Rebuilds the flag list from the profile state: GUIDs decoded from the tags first, then GUIDs
	/// derived from the maturity bits. Neither source is deduplicated against the other.
	/// </summary>
	public List<NGuid> GetContentFlags(){
		var combinedList = new List<NGuid>();

		if(ProfileDetails.tags != null){
			combinedList = combinedList.Concat(GetFlagsFromModIoTags(ProfileDetails.tags ?? Array.Empty<string>())).ToList();
		}

		// The SDK's maturity value is reinterpreted as this class's enum by number before being
		// expanded into GUIDs.
		if(ProfileDetails.maturityOptions.HasValue){
			MaturityOptions maturity = (MaturityOptions)ProfileDetails.maturityOptions.Value;
			combinedList = combinedList.Concat(GetFlagsFromMaturity(maturity)).ToList();
		}
	

		return combinedList;
	}

	/// <summary>
	/// Collects only the "tag" entries and skips any GUID also present in flags. Because
	/// ConvertTagsToKvp writes content flags under the same "tag" key, passing the flag list here
	/// separates plain tags from flags. Unparseable values are logged and skipped.
	/// </summary>
	public List<NGuid> GetTsTags(List<KeyValuePair<string, string>> kvpList, List<NGuid> flags){
		var tags = new List<NGuid>();

		for(int i = 0; i < kvpList.Count; i++){
			if(kvpList[i].Key != "tag"){
				continue;
			}
			try{
				var tag = new NGuid(kvpList[i].Value);
				if(!flags.Contains(tag)) { 
					tags.Add(tag);
				}
			} 
			catch{
				Debug.LogWarning("Encountered invalid GUID string while parsing tags: " + kvpList[i].Value);
				continue;
			}
		}

		return tags;
	}

	/// <summary>
	/// Produces display strings. Plain tags go through Tags.GetTagString unless they are flags, and
	/// "customTag" values are added verbatim. Unlike GetTsTags there is no try block, so an invalid
	/// GUID value throws out of this method.
	/// </summary>
	public List<string> GetFinalTags(List<KeyValuePair<string, string>> kvpList, List<NGuid> flags){
		var finalTags = new List<string>();

		//Add tags from profile
		for(int i = 0; i < kvpList.Count; i++){
			if(kvpList[i].Key == "tag"){
				var tag = new NGuid(kvpList[i].Value);
				string tagString = Tags.GetTagString(tag);
				if(!flags.Contains(tag)){
					finalTags.Add(tagString);
				}
			}
			else if (kvpList[i].Key == "customTag"){
				finalTags.Add(kvpList[i].Value);
			}
		}
		return finalTags;
	}

	/// <summary>
	/// Makes up to RetryCount + 1 attempts, since tries runs from 0 through RetryCount inclusive.
	/// On success SwitchState first seeds the version and changelog from ExportTemplate, and the
	/// two nulls that follow then clear them. If every attempt fails, the state is left unchanged
	/// and nothing is logged.
	/// </summary>
	public async Task LoadExistingMod(ModIO.ModId id, long userId){
		int tries = 0;

		while(tries <= UploadSettings.RetryCount) {
			if(userId == 0){
				//This can happen and isn't really a big deal because the ID will resubscribe itself after the next poll
				Debug.LogWarning("Couldn't load existing mod because User ID is 0");
				return;
			}

            var res = await ModIO.ModIOUnityAsync.GetMod(id);

            if (res.result.Succeeded())
            {
                SwitchState(State.ExistingMod);
                ProfileDetails.modId = id;
                ModFile.version = null;
                ModFile.changelog = null;
                LoadExistingModData(res.value, Publisher.Window);
                break;
            }

            await Task.Delay(UploadSettings.GetExpDelay(tries));
			tries++;
		}
	}

	/// <summary>
	/// Resolves a profile page URL to a mod owned by the current user. The name ID is the last path
	/// segment with any fragment removed, so "a/b/my-mod#files" gives "my-mod". The search runs
	/// fire-and-forget, and only faults are logged.
	/// </summary>
	public void LoadExistingMod(string modUrl, long userId){
		Debug.Log("Loading existing mod from URL: " + modUrl);

		if(userId == 0){
			//This can happen and isn't really a big deal because the ID will resubscribe itself after the next poll
			Debug.LogWarning("Couldn't load existing mod because User ID is 0");
			return;
		}

		var filter = new ModIO.SearchFilter(0, 100);
		filter.SetPageIndex(0);
		// This overrides the page size given in the constructor, so pages of 50 are requested.
		filter.SetPageSize(50);
		filter.ShowMatureContent(true);

		var nameId = modUrl.Split("/").Last().Split("#").First();

		var checkedMods = new List<string>();

		SearchModsForName(nameId, filter, checkedMods).ContinueWith(t => {
			Debug.LogError(t.Exception);
		}, TaskContinuationOptions.OnlyOnFaulted);
	}

	
	/// <summary>
	/// Walks the user's creations one page at a time through recursion until a profile's nameId
	/// matches. checkedMods accumulates across pages so the final log can list every name seen.
	/// </summary>
	private async Task SearchModsForName(string nameId, ModIO.SearchFilter filter, List<string> checkedMods, int pageIndex = 0){
		filter.SetPageIndex(pageIndex);

		var result = await ModIO.ModIOUnityAsync.GetCurrentUserCreations(filter);

		if(!result.result.Succeeded()){
			Debug.LogWarning("Failed to search for own mods to find mod from URL");
			return;
		}


		foreach(var profile in result.value.modProfiles){
			if(profile.nameId == nameId) { 
				Debug.Log("Found existing mod from URL");
				SwitchState(State.ExistingMod);
				ProfileDetails.modId = new ModIO.ModId(profile.id);
				ModFile.version = null;
				ModFile.changelog = null;
				LoadExistingModData(profile, Publisher.Window);
				return;
			}
			else { 
				checkedMods.Add(profile.nameId);
			}
		}

		// Stops once the pages read so far cover the total. With a page size of 50 and 120
		// results: page 0 gives 50 < 120, page 1 gives 100 < 120, and page 2 gives 150, so the
		// search ends.
		if((pageIndex + 1) * filter.GetPageSize() < result.value.totalSearchResultsFound){
			await SearchModsForName(nameId, filter, checkedMods, pageIndex + 1);
		}
		else {
			Debug.Log("Couldn't find existing mod with name ID '" + nameId + "' in your account. Checked entries: " + string.Join(", ", checkedMods));
			return;
		}
	}

	/// <summary>
	/// Callback-based load by numeric ID. Moving to LoadingMod first makes repeat calls return
	/// early until the callback settles the state. Unlike the other overloads, this one keeps the
	/// ExportTemplate version and changelog that SwitchState sets.
	/// </summary>
	public void LoadExistingMod(long existingId, EditorWindow window){
		if(CurrentState != State.NewMod && CurrentState != State.FailedExistingMod && CurrentState != State.FailedNewMod) {
			return;
		}

		SwitchState(State.LoadingMod);

		ModIO.ModIOUnity.GetMod(new ModIO.ModId(existingId), response => {
			if(response.result.Succeeded()) { 
				SwitchState(State.ExistingMod);
				ProfileDetails.modId = new ModIO.ModId(existingId);
				LoadExistingModData(response.value, window);
				return;
			}
			else {
				SwitchState(State.FailedExistingMod);
				Debug.LogWarning("Searched for existing mod profile, but couldn't find it: " + response.result);
				return;
			}
		});
	}

	/// <summary>
	/// Declared async void, so callers cannot await it. It does nothing if the URL is already known
	/// or there is no mod ID, and it repaints the window once the URL arrives.
	/// </summary>
	public async void EnsureModUrlLoaded(EditorWindow window){
		if(ModUrl != null){
			return;
		}
		if(!ProfileDetails.modId.HasValue){
			Debug.LogWarning("Couldn't load mod URL because ID was null!");
			return;
		}
		
		var result = await ModIO.ModIOUnityAsync.GetMod(ProfileDetails.modId??new ModIO.ModId(0));

		if(!result.result.Succeeded()){
			Debug.LogWarning("Couldn't get mod profile to load URL: " + result.result.message);
			return;
		}

		ModUrl = result.value.profilePageUrl;

		window.Repaint();
	}

	/// <summary>
	/// Entering ExistingMod seeds the modfile version and changelog from ExportTemplate. Callers
	/// that want them empty must null them after this call.
	/// </summary>
	public void SwitchState(State state){
		CurrentState = state;

		if(state == State.ExistingMod){
			ModFile.version = ExportTemplate.UpdateVersion;
			ModFile.changelog = ExportTemplate.UpdateChangelog;
		}
	}

	public void SwitchUploadState(UploadState state){
		CurrentUploadState = state;
	}



	/// <summary>
	/// Copies the remote profile fields into the editable state. For the logo and gallery, only
	/// file names are kept, not the images, so ProfileDetails.logo stays as it was.
	/// </summary>
	private void LoadExistingModData(ModIO.ModProfile profile, EditorWindow window){
		ProfileDetails.visible = profile.visible;
		ProfileDetails.name = profile.name;
		ProfileDetails.summary = profile.summary;
		ProfileDetails.description = profile.description;
		ProfileDetails.homepage_url = profile.homePageUrl;
		ProfileDetails.maturityOptions = profile.maturityOptions;
		ProfileDetails.tags = profile.tags;
		ProfileDetails.communityOptions = profile.communityOptions;

		ModUrl = profile.profilePageUrl;
		CurrentModFileUrl = profile.modfile.downloadBinaryUrl;
		// This snapshot is what UpdateKvp later deletes remotely before uploading new metadata.
		CurrentKvp = profile.metadataKeyValuePairs.ToList();

		CurrentLogoFileName = profile.logoImageOriginal.filename;

		CurrentGalleryFileNames = new List<string>();
		foreach(ModIO.DownloadReference image in profile.galleryImagesOriginal){
			CurrentGalleryFileNames.Add(image.filename);
		}

		window.Repaint();
	}

	/// <summary>
	/// Only null counts as a missing name, so an empty name passes. A summary shorter than 10
	/// characters fails, e.g. "short" (5) adds "Summary". The logo check reads the texture in
	/// ProfileDetails.logo, which LoadExistingModData does not fill.
	/// </summary>
	public bool VerifyRequiredFields(out List<string> missingFields){
		missingFields = new List<string>();
		bool isValid = true;
		if(ProfileDetails.name == null){
			missingFields.Add("Name");
			isValid = false;
		}

		if(ProfileDetails.summary == null || ProfileDetails.summary.Length < 10){
			missingFields.Add("Summary");
			isValid = false;
		}

		if(ProfileDetails.logo == null){
			missingFields.Add("Logo");
			isValid = false;
		}

		return isValid;
	}

	public bool CanUpload(){
		if(CurrentUploadState == UploadState.Downloading || CurrentUploadState == UploadState.Uploading){
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Starts the new-mod pipeline without awaiting it, logging only faults. The repaint right
	/// after the call happens before the pipeline has finished.
	/// </summary>
	public void Upload(){
		if(!CanUpload()){
			return;
		}
		switch(CurrentState){
			case State.NewMod:
			case State.FailedExistingMod:
				UploadAsNew(Publisher.Window).ContinueWith(t => {
					Debug.LogError(t.Exception);
				}, TaskContinuationOptions.OnlyOnFaulted);
			
				Publisher.Window.Repaint();
				break;

			default:
				Debug.LogError("Tried uploading but was in invalid state: " + CurrentState);
				break;
		}
	}

	/// <summary>
	/// The steps run in order and stop at the first failure: create profile, upload gallery, upload
	/// metadata, upload file. CreateProfile has to come first because it sets ProfileDetails.modId,
	/// which every later step uses.
	/// </summary>
	private async Task UploadAsNew(EditorWindow window){
		//Parse LocalContentFlags into format that works for ModIO
		ParseContentFlags(out List<string> categories, out MaturityOptions maturity);

		// The fixed capability strings are appended after the flag-derived categories and the
		// asset-type name.
		categories = categories.Concat(GetCapabilities()).ToList();

		//Set ModIO tags and maturity options
		ProfileDetails.tags = categories.ToArray();
		ProfileDetails.maturityOptions = (ModIO.MaturityOptions)maturity;

		PrepareGalleryImages();

		CurrentUploadState = UploadState.Uploading;
		UploadProgressMessage = "Creating Mod Profile...";
		window.Repaint();
		if(!await CreateProfile(window)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to create mod profile!";
			return;
		}

		UploadProgressMessage = "Uploading Gallery Media...";
		// The logo is still set when CreateProfile sends ProfileDetails. It is cleared here so the
		// media request carries only gallery images, and restored once that request succeeds.
		var tmpLogo = ProfileDetails.logo;
		ProfileDetails.logo = null;
		if(!await AddMedia(window, true, false)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to upload gallery media!";
			return;
		}
		ProfileDetails.logo = tmpLogo;

		UploadProgressMessage = "Uploading Search Tags...";
		window.Repaint();
		if(!await UploadKvps(window)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to upload search tags!";
			return;
		}

		//Upload mod
		UploadProgressMessage = "Uploading Mod File...";
		window.Repaint();
		if(!await UploadFile(window)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to upload mod file!";
			return;
		}
		
		CurrentUploadState = UploadState.Success;
		UploadProgressMessage = "Done Uploading";

		// Links the local content ID to the new remote ID (as its string form) so later publishes
		// can find the existing mod.
		RemoteIdCache.AddOrUpdateRelation(LocalContentId, Publisher.RemoteDestination.ModIo, ProfileDetails.modId.ToString());
	}

	/// <summary>
	/// Each attempt uses a new creation token. A successful result with a null ID is retried just
	/// like a failed call. uiMessageCache keeps the base message so the retry suffixes don't pile
	/// up across attempts.
	/// </summary>
	private async Task<bool> CreateProfile(EditorWindow window){
		var uiMessageCache = UploadProgressMessage;
		var tries = 0;

		while(tries <= UploadSettings.RetryCount){
			var result = await ModIO.ModIOUnityAsync.CreateModProfile(ModIO.ModIOUnity.GenerateCreationToken(), ProfileDetails);

			if(!result.result.Succeeded()){
				Debug.LogError("Creating mod profile failed: " + result.result.message);

				UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
				window.Repaint();

				await Task.Delay(UploadSettings.GetExpDelay(tries));
				tries++;
				continue;
			}

			ProfileDetails.modId = result.value;
			if(ProfileDetails.modId == null){
				Debug.LogError("Returned mod ID was null: " + result.result.message);

				UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
				window.Repaint();

				await Task.Delay(UploadSettings.GetExpDelay(tries));
				tries++;
				continue;
			}
			return true;
		}
		return false;
	}


	
	/// <summary>
	/// Joins pairs as key:value separated by commas without escaping. For example, [("tag","a"),
	/// ("_twl_version","1")] becomes "tag:a,_twl_version:1", and an empty array gives "".
	/// </summary>
	private string BlobifyKvp(KeyValuePair<string, string>[] kvps){
		var parts = new string[kvps.Count()];

		for (var idx = 0; idx < kvps.Count(); ++idx)
		{
			parts[idx] = kvps[idx].Key + ":" + kvps[idx].Value;
		}

		return string.Join(",", parts);
	}

	/// <summary>
	/// Rebuilds Kvp from the current tags and adds the version entry, so Kvp always has at least
	/// one pair when the count check runs. The result is false only after all RetryCount + 1
	/// attempts fail.
	/// </summary>
	private async Task<bool> UploadKvps(EditorWindow window){
		var success = true;

		ConvertTagsToKvp();

		// Because we're base64ing our tags, they don't know their version. This is the TaleWeaver version
		Kvp.Add(new KeyValuePair<string, string>("_twl_version", CreatureEditorWindow.CurrentVersion));

		var uiMessageCache = UploadProgressMessage;
		if(Kvp.Count > 0){
			var tries = 0;
			while(tries <= UploadSettings.RetryCount){
				var result = await ModIO.ModIOUnityAsync.AddModKvpMetadata(ProfileDetails.modId??new ModIO.ModId(0), Kvp);

				if(!result.Succeeded()){
					success = false;
					Debug.LogError("Uploading search tags failed: " + result.message);

					UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
					window.Repaint();

					await Task.Delay(UploadSettings.GetExpDelay(tries));
					tries++;
					continue;
				}

				success = true;
				break;
			}
		}

		
		return success;
	}

	/// <summary>
	/// An empty fileLocation makes the method package ModFilePath itself, and an empty result from
	/// that counts as failure. The modfile is tied to ProfileDetails.modId, so that ID must already
	/// be set.
	/// </summary>
	public async Task<bool> UploadFile(EditorWindow window, string fileLocation = ""){
		if(fileLocation == ""){
			fileLocation = Publisher.PrepareModFiles(ModFilePath);
			if(fileLocation == ""){
				Debug.LogError("Preparing mod files for upload failed!");
				return false;
			}
		}

		ModFile.modId = ProfileDetails.modId;
		ModFile.directory = fileLocation;

		// Evaluate and insert custom tags
		// Note that multiple CustomTags can exist per language
		var serializableKvpList = new List<KeyValuePair<string, string>>(Kvp);

		// Plain "customTag" entries are replaced by language-keyed ones, e.g. a tag with ShortCode
		// "en" and text "dragon" becomes "customTag-en:dragon". Several entries can share a
		// language.
		serializableKvpList = serializableKvpList.FindAll(md => md.Key != "customTag");
		serializableKvpList.AddRange(CustomTags.Select(c => new KeyValuePair<string, string>($"customTag-{c.Language.ShortCode}", c.Text)));
		
		// Write custom tags as metadata
		ModFile.metadata = BlobifyKvp(serializableKvpList.ToArray());

		var uiMessageCache = UploadProgressMessage;

		var success = false;
		var tries = 0;
		while(tries <= UploadSettings.RetryCount){
			var uploadTask = ModIO.ModIOUnityAsync.UploadModfile(ModFile);
            // The handle is fetched right after starting the upload. The loop below polls it every
            // 100 ms to repaint the progress display until it reports completion or failure.
            Progress = ModIO.ModIOUnity.GetCurrentUploadHandle();

			while(!Progress.Completed && !Progress.Failed){
				await Task.Delay(100);
				window.Repaint();
			}

			var result = await uploadTask;
			Progress = null;

			if(!result.Succeeded()){
				success = false;
				Debug.LogError("Uploading mod file failed: " + result.message);

				UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
				window.Repaint();

				await Task.Delay(UploadSettings.GetExpDelay(tries));
				tries++;
				continue;
			}

			success = true;
			break;
		}

		// The upload directory is removed whether the upload succeeded or not, including a path
		// supplied by the caller.
		Bounce.IO.FileUtilities.DeleteDirectoryRecursively(fileLocation);
		return success;
	}

	/// <summary>
	/// Sizes both arrays to NewGalleryFiles, so an empty list leaves zero-length arrays, and
	/// AddMedia's length check treats those as no images. The names keep their original extensions.
	/// </summary>
	private void PrepareGalleryImages(){
		ProfileDetails.images = new Texture2D[NewGalleryFiles.Count];
		ProfileDetails.imagesNames = new string[NewGalleryFiles.Count];
		for(int i = 0; i < NewGalleryFiles.Count; i++)
		{
			var tex = Publisher.LoadImageIntoTexture(NewGalleryFiles[i]);
			ProfileDetails.images[i] = tex;
			ProfileDetails.imagesNames[i] = Path.GetFileName(NewGalleryFiles[i]);
		}
	}

	/// <summary>
	/// Splits ContentFlags by exact GUID string. Three known GUIDs are emitted as Base32 text of
	/// their bytes in the category list, and four set maturity bits. Any other flag is ignored
	/// here. Only the Creature asset type adds its category name; every other type logs a warning.
	/// </summary>
	public void ParseContentFlags(out List<string> categories, out MaturityOptions maturity){
		categories = new List<string>();
		maturity = MaturityOptions.None;

		foreach(var flag in ContentFlags){
			var flagString = flag.ToString();
			switch(flagString)
			{
				case "694bf16a-9b5f-4524-8449-40ddbe7f2fea":
					categories.Add(Base32.ToBase32String(flag.ToArray(), false));
					break;
				case "005f38a1-81d9-48e8-81f2-6c33a1d7536d":
					categories.Add(Base32.ToBase32String(flag.ToArray(), false));
					break;
				case "1e4b6a8e-e91a-44fa-b52c-959709f92831":
					categories.Add(Base32.ToBase32String(flag.ToArray(), false));
					break;
				//Maturity cases
				case "fda654f9-e68e-4081-88e0-64282a545f4d":
					maturity |= MaturityOptions.Alcohol;
					break;
				case "53fdd2e1-b026-4cba-b18b-dee91ddb6039":
					maturity |= MaturityOptions.Drugs;
					break;
				case "d3ca51ab-00b3-4718-9136-4cd642cf0629":
					maturity |= MaturityOptions.Violence;
					break;
				case "e42383f0-f37d-4729-b5fc-85a0f87eb7bb":
					maturity |= MaturityOptions.Explicit;
					break;
			}
		}

		switch(AssetType){
			case AvailableAssetTypes.Creature:
				//Add any missing category tags
				categories.Add("Creature");
				break;

			default:
				Debug.LogWarning("Couldn't add asset type category because it was unknown: " + AssetType);
				break;
		}
		
	}


	/// <summary>
	/// Returns the same three strings on every call. UploadAsNew and UpdateMod append them to the
	/// tag list.
	/// </summary>
	private List<string> GetCapabilities(){
		var capabilities =  new List<string>();

		capabilities.Add("I66VK6RQKXVEJLDKB2CE6QL7IE");
		capabilities.Add("4EIWXSZKYONUZPKDSKMAIFSILY");
		capabilities.Add("AKQIGJHGKL2EXIUC5KRTW2IAYY");

		return capabilities;
	}


	/// <summary>
	/// Clears Kvp first so repeated calls never duplicate entries. It then writes TsTags and
	/// ContentFlags both under "tag", and custom tag text under "customTag".
	/// </summary>
	public void ConvertTagsToKvp(){
		Kvp.Clear();

		foreach(NGuid tag in TsTags){
			Kvp.Add(new KeyValuePair<string, string>("tag", tag.ToString()));
		}
		foreach(NGuid tag in ContentFlags){
			Kvp.Add(new KeyValuePair<string, string>("tag", tag.ToString()));
		}

		foreach(var tag in CustomTags){
			Kvp.Add(new KeyValuePair<string, string>("customTag", tag.Text));
		}
	}


	/// <summary>
	/// Sends ProfileDetails as an edit with the logo cleared so it is not uploaded again. When
	/// skipFlags is true, tags and maturity are also nulled so the edit is sent without them.
	/// Whatever the outcome, the stored values are put back after the retry loop.
	/// </summary>
	private async Task<bool> EditProfile(EditorWindow window, bool skipFlags){
		var tagsStore = ProfileDetails.tags;
		var maturityStore = ProfileDetails.maturityOptions;
		var logoStore = ProfileDetails.logo;
		//Clear logo to prevent needless reupload
		ProfileDetails.logo = null;
		if(skipFlags){
			//Don't edit tags if we won't be creating a new version a bit later
			ProfileDetails.tags = null;
			ProfileDetails.maturityOptions = null;
		}

		var uiMessageCache = UploadProgressMessage;
		var success = false;
		var tries = 0;
		while(tries <= UploadSettings.RetryCount){
			var result = await ModIO.ModIOUnityAsync.EditModProfile(ProfileDetails);

			if(!result.Succeeded()){
				success = false;
				Debug.LogError("Editing mod profile failed: " + result.message);
				UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
				window.Repaint();
				await Task.Delay(UploadSettings.GetExpDelay(tries));
				tries++;
				continue;
			}

			success = true;
			break;
		}

		if(skipFlags){
			//Reassign flags for version edit
			ProfileDetails.tags = tagsStore;
			ProfileDetails.maturityOptions = maturityStore;
		}

		ProfileDetails.logo = logoStore;

		return success;
	}

	/// <summary>
	/// Edits only the basic profile fields. Passing true keeps tags and maturity out of this edit.
	/// </summary>
	public async Task UpdateProfile(EditorWindow window){
		if(!CanUpload()) { return; }
		CurrentUploadState = UploadState.Uploading;
		UploadProgressMessage = "Updating Basic Info...";
		window.Repaint();
		if(!await EditProfile(window, true)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to update basic info!";
			return;
		}

		CurrentUploadState = UploadState.Success;
		UploadProgressMessage = "Done Updating Basic Info";
		window.Repaint();
	}

	/// <summary>
	/// Uploads the logo and gallery when either is present, then deletes the previously known
	/// gallery files if deleteOld is set. initialUpload forces deleteOld off because a fresh mod
	/// has no old media. Either stage returns false once its retries are used up.
	/// </summary>
	private async Task<bool> AddMedia(EditorWindow window, bool initialUpload, bool deleteOld = true){
		if(initialUpload){
			deleteOld = false;
		}
		if(ProfileDetails.logo != null || (ProfileDetails.images != null && ProfileDetails.images.Length > 0)){
			var uiMessageCache = UploadProgressMessage;
			var success = false;
			var tries = 0;
			while(tries <= UploadSettings.RetryCount){
				var result = await ModIO.ModIOUnityAsync.UploadModMedia(ProfileDetails);

				if(!result.Succeeded()){
					success = false;
					Debug.LogError("Uploading new media failed: " + result.message);
					UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
					window.Repaint();

					await Task.Delay(UploadSettings.GetExpDelay(tries));
					tries++;
					continue;
				}

				success = true;
				break;
			}
			if(!success) { return false; }
		}

		if(deleteOld && CurrentGalleryFileNames != null && CurrentGalleryFileNames.Count > 0){
			var success = false;

			UploadProgressMessage = "Deleting old media...";
			var uiMessageCache = UploadProgressMessage;
			window.Repaint();
			var tries = 0;
			while(tries <= UploadSettings.RetryCount){
				var result = await ModIO.ModIOUnityAsync.DeleteModMedia(ProfileDetails.modId??new ModIO.ModId(0), CurrentGalleryFileNames.ToArray());

				if(!result.result.Succeeded()){
					success = false;
					Debug.LogError("Deleting old media failed: " + result.result.message);
					UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
					window.Repaint();

					await Task.Delay(UploadSettings.GetExpDelay(tries));
					tries++;
					continue;
				}

				success = true;
				break;
			}
			if(!success) { return false; }
		}

		if(ProfileDetails.imagesNames != null){
			// The new names become stem + ".png", so "shot.jpg" is recorded as "shot.png". This
			// list is what the next deleting call removes.
			CurrentGalleryFileNames = new List<string>(ProfileDetails.imagesNames.Select(name => Path.GetFileNameWithoutExtension(name) + ".png"));
		} else if(deleteOld) {
			CurrentGalleryFileNames?.Clear();
		}

		return true;
	}

	/// <summary>
	/// Loads the gallery images, then nulls whichever of logo or gallery the user chose to keep.
	/// Old gallery files are deleted only when the gallery is being replaced, since
	/// ShouldUpdateMedia is passed as deleteOld.
	/// </summary>
	public async Task UpdateMedia(EditorWindow window){
		if(!CanUpload()) { return; }

		PrepareGalleryImages();

		CurrentUploadState = UploadState.Uploading;

		//Override logo value if user has opted to keep it
		if(!ShouldUpdateLogo){
			ProfileDetails.logo = null;	
		}
		if(!ShouldUpdateMedia){
			ProfileDetails.images = null;
			ProfileDetails.imagesNames = null;
		}

		if(!ShouldUpdateLogo && !ShouldUpdateMedia){
			//This shouldn't really happen, but here for safety
			Debug.Log("No media to update!");
			CurrentUploadState = UploadState.Success;
			return;
		}


		UploadProgressMessage = "Uploading New Media...";
		window.Repaint();
		if(!await AddMedia(window, false, ShouldUpdateMedia)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to update gallery media";
			return;
		}

		CurrentUploadState = UploadState.Success;
		UploadProgressMessage = "Done Updating Media (Changes may take a few minutes to apply)";
	}

	/// <summary>
	/// Publishes a new version. A temporary ProfileDetails holding only the mod ID, tags and
	/// maturity is sent, so the flag edit changes just those fields. The original object is
	/// restored before the result is checked. The metadata and file uploads that follow use the
	/// restored details.
	/// </summary>
	public async Task UpdateMod(EditorWindow window, string path = ""){
		if(!CanUpload()) { return; }

		//Temporarily store existing profile details
		var profileDetailsStore = ProfileDetails;

		//Create a new instance of profile details
		ProfileDetails = new ModIO.ModProfileDetails();

		//The mod id has to stay the same
		ProfileDetails.modId = profileDetailsStore.modId;

		ParseContentFlags(out List<string> categories, out MaturityOptions maturity);

		categories = categories.Concat(GetCapabilities()).ToList();

		ProfileDetails.tags = categories.ToArray();
		ProfileDetails.maturityOptions = (ModIO.MaturityOptions)maturity;

		CurrentUploadState = UploadState.Uploading;
		UploadProgressMessage = "Updating Content Flags...";
		window.Repaint();
		var editSucceeded = await EditProfile(window, false);

		//Restore previous instance of the profile details
		ProfileDetails = profileDetailsStore;

		if(!editSucceeded){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to update Content Flags!";
			return;
		}

		UploadProgressMessage = "Updating Search Tags...";
		window.Repaint();
		if(!await UpdateKvp(window)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to Update Search Tags!";
			return;
		}

		//Upload new mod file to profile
		UploadProgressMessage = "Uploading new Mod File...";
		window.Repaint();
		if(!await UploadFile(window, path)){
			CurrentUploadState = UploadState.Failed;
			UploadProgressMessage = "Failed to upload mod file!";
			return;
		}

		CurrentUploadState = UploadState.Success;
		UploadProgressMessage = "Done uploading new mod version";
		window.Repaint();
	}

	/// <summary>
	/// Deletes the pairs in CurrentKvp with at most RetryCount attempts, skipping this step when
	/// the list is empty. It then uploads the new pairs. The stored snapshot is replaced only after
	/// both steps succeed.
	/// </summary>
	public async Task<bool> UpdateKvp(EditorWindow window){
		var uiMessageCache = UploadProgressMessage;
		
		var success = true;
		if(CurrentKvp.Count > 0) {
			for(int tries = 0; tries < UploadSettings.RetryCount; tries++){
				var result = await ModIO.ModIOUnityAsync.DeleteModKvpMetadata(ProfileDetails.modId??new ModIO.ModId(0), CurrentKvp);

				if(!result.Succeeded())
				{
					Debug.LogError("Deleting old kvps failed: " + result.message);
					success = false;

					UploadProgressMessage = uiMessageCache + UploadSettings.RetryMessage(tries);
					window.Repaint();
					
					await Task.Delay(UploadSettings.GetExpDelay(tries));
					
					continue;
				}

				success = true;
				break;
			}
		}

		if(!success){ return false; }

		//Upload new tags
		if(!await UploadKvps(window)){
			Debug.LogError("Failed to upload kvps in update process!");
			return false;
		}
		// A copy is taken so later rebuilds of Kvp do not change the record of what is now remote.
		CurrentKvp = new List<KeyValuePair<string, string>>(Kvp);

		return true;
	}

	/// <summary>
	/// Downloads the current modfile into memory, opens it as a zip and copies its root.tsMod entry
	/// into the shared _dataStream, rewound to position 0. On success the state is left at
	/// Downloading for the caller to change. A missing or unreadable entry sets DownloadingFailed
	/// and returns null.
	/// </summary>
	public async Task<Stream> DownloadModfile(EditorWindow window){
		if(_downloadClient == null) { _downloadClient = new HttpClient(); }
		if(CurrentUploadState == UploadState.Downloading || CurrentUploadState == UploadState.Uploading) {
			return null;
		}
		CurrentUploadState = UploadState.Downloading;
		UploadProgressMessage = "Downloading Existing Mod File...";
		window.Repaint();

		using(var httpStream = await _downloadClient.GetStreamAsync(CurrentModFileUrl)){
			using(var memoryStream = new MemoryStream()){
				await httpStream.CopyToAsync(memoryStream);
				memoryStream.Position = 0;

				_zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(memoryStream);

				var entry = _zipFile.GetEntry("root.tsMod");
				if(entry != null) {
					//Check to see if the entry can be decompressed before trying to decompress it
					if(entry.CanDecompress && entry.Size > 0)
					{
						try
						{
							// To show progress we need to manually read and copy the stream over
							var zipDataStream = _zipFile.GetInputStream(entry);
							if(_dataStream == null){
								_dataStream = new MemoryStream();
							} else {
								_dataStream.SetLength(0);
								_dataStream.Position = 0;
							}
							await zipDataStream.CopyToAsync(_dataStream);

							// Reset the dataStream to the beginning
							_dataStream.Position = 0;

							return _dataStream;
						}
						catch (Exception e)
						{
							Debug.LogWarning("Failed to decompress mod file: " + $"{e}");
							UploadProgressMessage = "Failed to decompress mod file!";
							CurrentUploadState = UploadState.DownloadingFailed;
							return null;
						}
					}

					//If we can't decompress for some reason, report the failure
					Debug.LogWarning("Can't decompress file: " + entry.Name);
					UploadProgressMessage = "File cannot be decompressed!";
					
				}
				else {
					Debug.LogWarning("Mod zip didn't contain expected file: root.tsMod");
					UploadProgressMessage = "Failed to find root file in mod zip!";
				}

				CurrentUploadState = UploadState.DownloadingFailed;
				return null;
			}
		}
	}
}
