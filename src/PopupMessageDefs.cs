/*
 * Component with an empty Awake and no other members.
 */
using UnityEngine;

public class PopupMessageDefs : MonoBehaviour
{
    void Awake()
    {
    }
}
