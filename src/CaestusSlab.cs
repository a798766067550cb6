/*
 * Shows one caestus option on the select panel. An unlocked slab shows its two hand buttons and
 * sets the slab material's progress to 1. A locked slab hides the buttons behind a blocker that
 * uses the locked material. Button presses go to the parent panel along with the hand they belong
 * to. For the Mobility slab only, Update reruns Start every three seconds, so its buttons follow
 * changes to the unlock state and the movement mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaestusSlab : MonoBehaviour
{
	public CaestusType caestusType;

	public MeshRenderer slabRenderer;

	public DiageticButton leftButton;

	public DiageticButton rightbutton;

	public Material lockedMaterial;

	public Material unlockedMaterial;

	public GameObject buttonBlocker;

	public Text text;

	private CaestusSelectPanel panel;

	private float hackCheckDelay;

	private void ButtonWasPressed(Object button)
	{
		DiageticButton diageticButton = button as DiageticButton;
		if (diageticButton == leftButton)
		{
			panel.CaestusButtonPressed(caestusType, left: true);
		}
		if (diageticButton == rightbutton)
		{
			panel.CaestusButtonPressed(caestusType, left: false);
		}
	}

	private void Start()
	{
		panel = GetComponentInParent<CaestusSelectPanel>();
		// Reset first, because Start runs again from Update and the state may have changed. A rerun
		// (hackCheckDelay was just set) first destroys the copy that the last run made.
		if (hackCheckDelay > 0f)
			Destroy(slabRenderer.sharedMaterial);
		slabRenderer.sharedMaterial = unlockedMaterial;
		if (MetagameController.HasUnlockedCaestus(caestusType))
		{
			leftButton.gameObject.SetActive(true);
			rightbutton.gameObject.SetActive(true);
			buttonBlocker.SetActive(false);
			// Writing through material changes this renderer's own instance, so unlockedMaterial
			// itself and the other slabs that share it are left untouched.
			slabRenderer.material.SetFloat("_progress", 1f);
			if (text != null)
			{
				text.gameObject.SetActive(false);
			}
			// With either touchpad movement mode, the Mobility buttons stay hidden even when
			// unlocked, and the text object is shown in their place.
			if (caestusType == CaestusType.Mobility && (Options.Instance.movementMode == MovementMode.InferiorTouchpad || Options.Instance.movementMode == MovementMode.InferiorTouchpadControllerOriented))
			{
				if (text != null)
				{
					text.gameObject.SetActive(true);
				}
				leftButton.gameObject.SetActive(false);
				rightbutton.gameObject.SetActive(false);
			}
		}
		else
		{
			leftButton.gameObject.SetActive(false);
			rightbutton.gameObject.SetActive(false);
			buttonBlocker.SetActive(true);
			buttonBlocker.GetComponent<Renderer>().sharedMaterial = lockedMaterial;
			slabRenderer.material.SetFloat("_progress", 0f);
		}
	}

	private void Update()
	{
		if (caestusType == CaestusType.Mobility)
		{
			hackCheckDelay -= Time.deltaTime;
			if (hackCheckDelay < 0f)
			{
				hackCheckDelay = 3f;
				Start();
			}
		}
	}
}
