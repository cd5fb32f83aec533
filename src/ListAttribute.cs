using UnityEngine;

/// @ingroup Metro
/// Use the List attribute to mark array fields in your scripts.
public class ListAttribute : PropertyAttribute {
}
