/*
 * Control subclass with no members of its own.
 */
using UnityEngine;
using Evrerel.Interface;

public class GridRow : Control
{
    
}
