using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The P&amp;L of a closed trade, shown over the bar where it closed.
/// </summary>
public class PLScore : MonoBehaviour {

	public Text pl;

}
