/*
 * Holds inspector-set data for one popup: an identifier, icon, title, body text and two button
 * labels, along with fallback, repeat and stat-prerequisite settings. It has no behaviour of its
 * own.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Popups/PopupDef")]
public class PopupDef : MonoBehaviour {
	
	public string m_sPopupID;
	public string m_sIcon;
	public string m_sTitle;
	public string m_sBody;
	public string m_sButtonA;
	public string m_sButtonB;
	
	public enum IfPopupDoesntAppear
	{
		k_eDoNothing,
		k_eDoButtonA,
		k_eDoButtonB
	}
	
	
	public IfPopupDoesntAppear m_ifPopupDoesntAppear = IfPopupDoesntAppear.k_eDoButtonA;
	
	
	public bool m_bMessageRepeats = false;
	
	public string m_sStatPrerequisiteName;
	public int m_nStatPrerequisiteValue;	
	
	public bool m_bRepeatEveryXTimes = false;
	
	public bool m_bStayActiveAfterButtonPress = false;
	
	
}
