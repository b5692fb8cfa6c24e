/*
 * Serializable wrapper that lets arrays of renderer arrays be edited in Unity's inspector.
 */
using UnityEngine;

[System.Serializable]
public class RendererHolder
{
   public Renderer[] renderers;
}
