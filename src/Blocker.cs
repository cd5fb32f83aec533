/*
 * Empty component that only marks a GameObject; it adds no data or behaviour.
 */
using UnityEngine;

public class Blocker : MonoBehaviour 
{
}
