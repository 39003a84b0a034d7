/*
 * Backs the home screen buttons: game-services sign-in, more games, newsletter, share, social and
 * privacy links, leaderboards, achievements, rating, quitting and the skip-animations toggle. Most
 * handlers send a tracking tag through PluginScript and increment a matching counter in Globals.
 * Start refreshes the sign-in display. When AndroidPlugin.Core.IsAmazon() is false, Start also
 * subscribes UpdateGPGS to the sign-in result events, which OnDestroy removes, and logs in
 * automatically on first launch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HomeScript : MonoBehaviour {
	public Sprite sp_Connected;
	public Sprite sp_Disconnected;
	public Sprite sp_IOS;
	public GameObject ConnexionBTN;
	public GameObject AchievementBTN;
	public GameObject LeaderboardBTN;
	public Image icn_gamecenter;
	public Toggle tg_skip_anims;

	void Start() {
		PluginScript.Instance.showPromo ();
		UpdateGPGS ();
		// UseHeader is set before the IsAmazon check, so it applies in every build; the early
		// return also skips the toggle sync at the end of Start.
		AndroidPlugin.Adskit.UseHeader = true;
		if (AndroidPlugin.Core.IsAmazon())
			return;
		
		CollectionEventManager.eventGameServices_onSignInSucceeded += UpdateGPGS;
		CollectionEventManager.eventGameServices_onSignInCanceled += UpdateGPGS;
		CollectionEventManager.eventGameServices_onSignInFailed += UpdateGPGS;	

		// firstSignIn is cleared right after the login call, whatever its outcome, so the
		// automatic login happens only once.
		if (Globals.I.firstSignIn.val) {
			PluginScript.Instance.GPGSLogin ();
			Globals.I.firstSignIn.val = false;
		}
		tg_skip_anims.isOn = Globals.I.skipAnims.val;
	}

	void OnDestroy() {
		CollectionEventManager.eventGameServices_onSignInSucceeded -= UpdateGPGS;
		CollectionEventManager.eventGameServices_onSignInCanceled -= UpdateGPGS;
		CollectionEventManager.eventGameServices_onSignInFailed -= UpdateGPGS;
	}

	/// <summary>
	/// A signed-in player is logged out; anyone else is asked to log in.
	/// </summary>
	public void Connect(){
		if(PluginScript.Instance.isSignedIn()){
			PluginScript.Instance.GPGSLogout();
			PluginScript.Instance.track("home/logoutgpgs");
		}else{
			PluginScript.Instance.GPGSLogin();
			PluginScript.Instance.track("home/logingpgs");
		}
	}


	public void UpdateGPGS() {
		if (AndroidPlugin.Core.IsAmazon())
			return;
		// The icon always follows the sign-in state, while the button label and the achievement
		// and leaderboard buttons change only while PlayServicesUI is active.
		icn_gamecenter.sprite = PluginScript.Instance.isSignedIn() ? sp_Connected : sp_Disconnected;
		if(UIManager.I.PlayServicesUI.activeSelf){
			ConnexionBTN.GetComponentInChildren<Text>().text = TextManager.translate[PluginScript.Instance.isSignedIn() ? 
				"res_google_disconnect" : "res_google_connect"];
			AchievementBTN.SetActive(PluginScript.Instance.isSignedIn());
			LeaderboardBTN.SetActive(PluginScript.Instance.isSignedIn());
		}
	}

	public void MoreGames(){
		PluginScript.Instance.track("home/moregames");
		PluginScript.Instance.showMoreGames();
		Globals.I.moregames.val++;
	}
	public void OtherGames(){
		PluginScript.Instance.track("quit/othergames");
		PluginScript.Instance.showOtherGames();
		Globals.I.moregames.val++;
	}

	public void NewsLetter() {		
		string appName = string.Empty;
		appName = PluginScript.Instance.getPName();
		string url = "http://m.gamestudio.example/redir.aspx?quid=nl&os=Android&source=" 
			+ appName.Substring(appName.LastIndexOf(".") + 1);
		Application.OpenURL(url);
		PluginScript.Instance.track("home/newsletter");
		Globals.I.newsletter.val++;
	}

	public void Share() {		
		string myGoogleTag  = PluginScript.Instance.googlshare; 
		string share_Msg    = TextManager.translate["res_share"];
		string share_Title  = TextManager.translate["share_subject"];
		string share_Sub   = TextManager.translate["share_title"];
		// %1s becomes the translated app name in all three strings; %2s in the message becomes the
		// share tag.
		share_Msg = share_Msg.Replace("%1s", TextManager.translate["app_name"]); 
		share_Msg = share_Msg.Replace("%2s", myGoogleTag); 
		share_Title = share_Title.Replace("%1s", TextManager.translate["app_name"]); 
		share_Sub = share_Sub.Replace("%1s", TextManager.translate["app_name"]); 
		PluginScript.Instance.track("home/share");
		PluginScript.Instance.share (share_Msg, share_Title, share_Sub, myGoogleTag);
		Globals.I.share.val++;
	}

	/// <summary>
	/// Only records the tracking tag; nothing is opened.
	/// </summary>
	public void AppOfTheDay() {		
		PluginScript.Instance.track("home/appofday");
	}

	public void Facebook() {		
		PluginScript.Instance.track("home/facebook");
		PluginScript.Instance.showMagmaFacebook();
		Globals.I.social.val++;
	}

	public void PrivacyPolicies() {		
		PluginScript.Instance.track("home/privaciepolicies");
        Application.OpenURL("http://www.gamestudio.example/privacypolicy/");
	}

	public void ShowLeaderboard()
	{
		PluginScript.Instance.track("home/leaderboad");
		PluginScript.Instance.showLeaderboards ();
	}

	public void ShowAchievement()
	{
		PluginScript.Instance.track("home/showachievement");
		PluginScript.Instance.showAchievements ();
	}

	public void Quit() 
	{
		PluginScript.Instance.track ("home/quit/yes");
		Application.Quit ();
	}

	public void Rate() {		
		PluginScript.Instance.rate ();
	}

	public void PlayBoing() {
		SoundEventManager.I.Play (AudioCollection.I.logo_sound);
	}

	public void ToggleSkip() {
		SoundEventManager.I.Play (AudioCollection.I.sfx_menu_click);
		// The handler stores the toggle's state as it is after the click.
		Globals.I.skipAnims.val = tg_skip_anims.isOn;
	}

}
