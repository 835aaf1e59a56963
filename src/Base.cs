/*
 * An empty MonoBehaviour subclass that View derives from.
 */
using UnityEngine;


public class Base : MonoBehaviour
{
    public Base() { }
}
