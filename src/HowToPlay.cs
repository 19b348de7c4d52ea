/*
 * Declares HowToPlay as a CanvasScreen subclass that adds no members.
 */
using UnityEngine;

public class HowToPlay : CanvasScreen
{
}
