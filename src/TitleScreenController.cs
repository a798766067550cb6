/*
 * Moves a spotlight across the title screen. Normal builds move it by elapsed time and then load
 * the cell scene once; the director version lets arrow keys scrub it and animates an enemy.
 */
using UnityEngine;

public class TitleScreenController : MonoBehaviour
{
	public Transform spotlight;
	public Transform lightStartPos;
	public Transform lightEndPos;

	bool haveStartedLoading;
	public Enemy enemy;
	public float titleTime = 2f;

	/// <summary>
	/// Vector3.Lerp clamps its factor. With titleTime 2, the light holds at the start for 0.5 s,
	/// reaches the end at 2.5 s, and loading starts then.
	/// </summary>
	float counter = -0.5f;

	float expressionChangeDelay = 0.2f;

	// Use this for initialization
	void Start ()
	{
		Time.timeScale = 1f;
	}
	// Update is called once per frame
	void Update ()
	{
		if (MetagameController.IsDirectorVersion)
		{
			if (enemy != null)
			{
				// The height swings between 6 and 6.65.
				enemy.pelvis.GetComponent<CharacterMaintainHeight>().desiredHeight = 6f + Mathf.PingPong(Time.time * 1.5f, 0.65f);
			}
			// The arrow keys move the light back or forward at 0.75 of real time; the counter has
			// no bound, but Lerp clamps the position.
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				counter -= Time.deltaTime * 0.75f;
			}
			if (Input.GetKey(KeyCode.RightArrow))
			{
				counter += Time.deltaTime * 0.75f;
			}
			spotlight.transform.position = Vector3.Lerp(lightStartPos.position, lightEndPos.position, counter / titleTime);

			expressionChangeDelay -= Time.deltaTime;
			if (enemy != null && expressionChangeDelay < 0f)
			{
				expressionChangeDelay = UnityEngine.Random.Range(0.25f, 0.55f);
				// The integer Range leaves out the maximum, so cases 0–3 cover all four
				// expressions.
				switch (UnityEngine.Random.Range(0, 4))
				{
					case 0: enemy.head.SetExpression(Head.Expression.Angry); break;
					case 1: enemy.head.SetExpression(Head.Expression.Effort); break;
					case 2: enemy.head.SetExpression(Head.Expression.Shocked); break;
					case 3: enemy.head.SetExpression(Head.Expression.Smile); break;
				}
			}
		}
		else
		{
			counter += Time.deltaTime;
			spotlight.transform.position = Vector3.Lerp(lightStartPos.position, lightEndPos.position, counter / titleTime);
			// The flag makes the scene load only once.
			if (counter > titleTime && !haveStartedLoading)
			{
				CellController.LoadCellScene();
				haveStartedLoading = true;
			}
		}
	}
}
