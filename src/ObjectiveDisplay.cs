/*
 * Shows one objective's progress on a canvas. Initialize stores the objective, points the canvas
 * at the render camera, picks an icon and hides widgets by objective type, then fills the counter.
 * Update must not run before Initialize, because it reads the stored objective. Update drives the
 * slider from time for Survive and Combo objectives, and RefreshCounters rewrites the counter text
 * or, once the objective is complete, swaps to the header message.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ObjectiveDisplay : MonoBehaviour
{
	public TextMeshProUGUI headerText;

	public GameObject objectiveCounterContainer;
	public Image objectiveIcon;
	public TextMeshProUGUI progressCounter;
	public Slider progressBar;

	private Objective objective;

	public void Initialize( Objective objective, Camera renderCamera )
	{
		this.objective = objective;
		GetComponent<Canvas>().worldCamera = renderCamera;

		if( objectiveIcon != null )
		{
			// The icon is matched by style action in the config list; with no match the existing
			// sprite is kept.
			ObjectiveIcon icon = MetagameController.Config.objectiveIcons.Find( o => o.styleAction == objective.info.styleAction );
			if( icon != null )
			{
				objectiveIcon.sprite = icon.image;
			}
		}

		// A style-action objective hides the header and bar but keeps the counter.
		if( objective.info.type == ObjectiveInfo.Type.StyleAction )
		{
			headerText.gameObject.SetActive( false );
			progressBar.gameObject.SetActive( false );
		}
		else if( objective.info.type == ObjectiveInfo.Type.Survive )
		{
			objectiveCounterContainer.SetActive( false );
			headerText.text = "Survive:";
		}
		else if( objective.info.type == ObjectiveInfo.Type.Combo )
		{
			headerText.text = "Combo:";
		}

		RefreshCounters();
	}

	private void Update()
	{
		// The bar is updated only while it is active, so types whose bar is hidden skip this step.
		if( progressBar.gameObject.activeSelf )
		{
			switch( objective.info.type )
			{
				case ObjectiveInfo.Type.Survive:
					// This gives the fraction of survive time left. For example, amount 30 with 12
					// seconds elapsed gives (30-12)/30 = 0.6.
					progressBar.value = ( objective.info.amount - ( Time.time - objective.startTime ) ) / objective.info.amount;
					break;
				case ObjectiveInfo.Type.Combo:
					// This gives the share of the combo timeout still remaining.
					progressBar.value = objective.ComboTimeLeft / objective.info.timeOut;
					break;
			}
		}
	}

	public void RefreshCounters()
	{
		// On completion the header, even if hidden for a style action, is shown again with the
		// wrapped message, and the counter and bar are hidden.
		if( objective.IsComplete )
		{
			headerText.enableWordWrapping = true;
			headerText.text = "Defeat all enemies";
			headerText.gameObject.SetActive( true );
			objectiveCounterContainer.SetActive( false );
			progressBar.gameObject.SetActive( false );
		}
		else
		{
			// Each type writes progress over target, for example "3/10".
			switch( objective.info.type )
			{
				case ObjectiveInfo.Type.StyleAction:
					progressCounter.text = objective.progressI + "/" + objective.info.amount;
					break;
				case ObjectiveInfo.Type.Combo:
					progressCounter.text = objective.progressI + "/" + objective.info.amount;
					break;
				default:
					progressCounter.text = objective.progressI + "/" + objective.info.amount;
					break;
			}
		}
	}
}
