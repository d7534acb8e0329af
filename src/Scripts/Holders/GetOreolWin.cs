/*
 * Shows a popup for a newly reached oreol with its win count and the player's avatar. The avatar
 * background first shows the previous oreol's colour (oreolId - 1), slides off to the right, then
 * comes back from the left in the new colour. setOreol resets the timer and clears the saved next
 * oreol id, and Update drives the timeline from that timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetOreolWin : Popup {
	public Text title;
	public Text vinCountLabel;
	public Text vinCountValueLabel;
	public Image avatarBack;
	public Image avatar;

	private Vector2 pos;
	private float t;

	private int oreolId;

	public override void Start(){
		base.Start ();
		title.text = Localization.localize ("str_congratulations");
		vinCountLabel.text = Localization.localize ("str_new_oreol");
		// Remembers the resting position that the slide animation starts from and returns to.
		pos = avatarBack.rectTransform.anchoredPosition;
	}

	public void setOreol(int _oreolId){
		oreolId = _oreolId;
		t = 0f;
		Saves.setNextOreolId (0);
		int winsCount = ConfigManager.getOreolVins (oreolId);
		vinCountValueLabel.text = winsCount.ToString();
		avatar.sprite = WinManager.instance.getSprite (Saves.instance.getPlayerAvatar (), "userInfoPvpOrelIcon");
		avatarBack.color = ConfigManager.getOreolColor (oreolId - 1);

		Saves.setUserInfoBageOn (true);
	}

	public override void Update ()
	{
		base.Update ();
		t += Time.deltaTime;
		float interval = .5f;
		float delay = .3f;
		if (t > delay && t <= delay + interval) {
			// From 0.3 to 0.8 s the background slides right by one screen width. For example, t =
			// 0.55 puts it at pos.x + Screen.width / 2, truncated to an int.
			avatarBack.rectTransform.anchoredPosition = new Vector2 ((int) Mathf.Lerp (pos.x, pos.x + Screen.width, (t - delay) / interval), pos.y);
		} else if (t > delay + interval && t <= delay + interval + interval) {
			avatarBack.color = ConfigManager.getOreolColor (oreolId);
			// From 0.8 to 1.3 s it uses the new colour and slides in from one screen width to the
			// left.
			avatarBack.rectTransform.anchoredPosition = new Vector2 ((int) Mathf.Lerp (pos.x - Screen.width, pos.x, (t - delay - interval) / interval), pos.y);
		} else if(t >= delay + interval + interval) {
			// After 1.3 s it snaps to its resting position.
			avatarBack.rectTransform.anchoredPosition = new Vector2 (pos.x, pos.y);
		}
	}

	public override void backClicked()
	{
		base.backClicked();
	}
}
