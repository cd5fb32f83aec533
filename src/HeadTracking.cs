/*
 * Declares a MonoBehaviour with no members, adding no behavior of its own.
 */
using UnityEngine;

public class HeadTracking : MonoBehaviour
{
}
