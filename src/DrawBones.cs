using UnityEngine;

/// <summary>
/// Draws each bone of the child skinned mesh as a white debug line to its parent bone, redrawn
/// every frame.
/// </summary>
public class DrawBones : MonoBehaviour 
{
    SkinnedMeshRenderer m_Renderer;

    void Start()
    {
        
        //Fetch the SkinnedMeshRenderer on this GameObject
        m_Renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        //If no SkinnedMeshRenderer, output warning to let the user know no Bones are found
        if (m_Renderer == null)
        {
            Debug.LogWarning("No SkinnedMeshRenderer found, script removed");
            // Removing the component keeps LateUpdate from running without a renderer.
            Destroy(this);
        }
           
    }

    void LateUpdate()
    {
      
        //Fetch the bones of the Renderer
        Transform[] bones = m_Renderer.bones;
        for (int j = 0; j < bones.Length; j++)
        {

            //Output a white line between the Bones’ Transforms
            Debug.DrawLine(bones[j].position, bones[j].parent.position, Color.white);
        }
    }
}
