/*
 * Draws an Image through a copied material whose stencil test is NotEqual.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageCutoutUI : Image
{
    private Material cutoutMaterial;

    public override Material materialForRendering
    {
        get
        {
            // The copy is made once and cached.
            if (cutoutMaterial == null)
            {
                cutoutMaterial = new Material(base.materialForRendering);
                cutoutMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            }
            return cutoutMaterial;
        }
    }

}
