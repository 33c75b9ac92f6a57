/*
 * Extension that shows a whole texture on a tk2d sprite. It assigns the texture to the sprite's
 * material and resets the first four mesh UVs to the unit square.
 */
using UnityEngine;

public static class Tk2dUtil
{
	public static void SwitchToTexture(this tk2dSprite sprite, Texture2D texture)
	{
		if (sprite != null)
		{
			Renderer spriteRenderer = sprite.GetComponent<Renderer>();
			MeshFilter spriteMesh = sprite.GetComponent<MeshFilter>();
			if (spriteRenderer != null &&
			    spriteMesh != null)
			{
				spriteRenderer.material.mainTexture = texture;
				// The UVs come from the shared mesh, so every object using that mesh changes too.
				// The mesh needs at least four UVs.
				Vector2[] uvs = spriteMesh.sharedMesh.uv;
				uvs[0] = new Vector2(0, 0);
				uvs[1] = new Vector2(1, 0);
				uvs[2] = new Vector2(0, 1);
				uvs[3] = new Vector2(1, 1);
				spriteMesh.sharedMesh.uv = uvs;
			}
		}
	}
}
