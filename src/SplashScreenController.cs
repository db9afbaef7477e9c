/*
 * Plays a splash screen: three images start displaced by their offsets and slide back to their
 * editor positions one after another. Update turns the time left before _endTime into progress,
 * and _step picks which image moves. Once all three are in place, Advance fades the panel in and
 * loads MainGameScene.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreenController : MonoBehaviour
{
	public Image PanelFade;
	public Image Pretty, Standard, Games;

	public string MainGameScene;

	public Vector2 PrettyOffset;
	public Vector2 StandardOffset;
	public Vector2 GamesOffset;

	public Vector3 OriginalPositionPretty;
	public Vector3 OriginalPositionStandard;
	public Vector3 OriginalPositionGames;

	public float Duration;
	public float DelayBefore;
	public float DelayAfter;

	private float _endTime;
	private int _step;

	void Awake ()
	{
		this.OriginalPositionPretty = Pretty.transform.position;
		this.OriginalPositionStandard = Standard.transform.position;
		this.OriginalPositionGames = Games.transform.position;
	
		Pretty.transform.position = new Vector3 (Pretty.transform.position.x + PrettyOffset.x, Pretty.transform.position.y + PrettyOffset.y, Pretty.transform.position.z);
		Standard.transform.position = new Vector3 (Standard.transform.position.x + StandardOffset.x, Standard.transform.position.y + StandardOffset.y, Standard.transform.position.z);
		Games.transform.position = new Vector3 (Games.transform.position.x + GamesOffset.x, Games.transform.position.y + GamesOffset.y, Games.transform.position.z);

		// The first slide ends after the start delay plus one Duration; later slides each get one
		// Duration.
		this._endTime = Time.time + DelayBefore + Duration;
		this._step = 1;
	}

	void Update ()
	{
		// Compares against time since the game started, not since Awake.
		if (Time.time > DelayBefore) {
			// Progress from time left: with Duration 2 and 0.5 seconds left it is (2 - 0.5) / 2 =
			// 0.75; once past _endTime it becomes 1.
			float lerp = this._endTime - Time.time;
			if (lerp < 0)
				lerp = 1;
			else
				lerp = (Duration - lerp) / Duration;
							
			if (this._step == 1) {
				// Lerps from the current position each frame rather than from the start, so the
				// image closes in on its target quickly at first and slows down.
				Pretty.transform.position = new Vector3(Mathf.Lerp(Pretty.transform.position.x, this.OriginalPositionPretty.x, lerp),
				                                        Mathf.Lerp(Pretty.transform.position.y, this.OriginalPositionPretty.y, lerp),
				                                        Pretty.transform.position.z);
			} else if (this._step == 2) {
				Standard.transform.position = new Vector3(Mathf.Lerp(Standard.transform.position.x, this.OriginalPositionStandard.x, lerp),
				                                          Mathf.Lerp(Standard.transform.position.y, this.OriginalPositionStandard.y, lerp),
				                                          Standard.transform.position.z);
			}else if (this._step == 3) {
				Games.transform.position = new Vector3(Mathf.Lerp(Games.transform.position.x, this.OriginalPositionGames.x, lerp),
				                                       Mathf.Lerp(Games.transform.position.y, this.OriginalPositionGames.y, lerp),
				                                       Games.transform.position.z);
			}

			// At full progress the next image begins and gets a fresh end time.
			if (lerp >= 1) {
				this._step ++;
				this._endTime = Time.time + Duration;
			}

			if (this._step == 4) {
				StartCoroutine(this.Advance ());
			}
		}
	}

	private IEnumerator Advance ()
	{
		// Fades the panel to full opacity over DelayAfter and loads the scene once that time has
		// passed.
		PanelFade.DOFade (1, this.DelayAfter);

		yield return new WaitForSeconds (this.DelayAfter);
		SceneManager.LoadScene (this.MainGameScene);
	}
}
