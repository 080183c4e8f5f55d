/*
 * Stores the object's default opacity, which RLMeshEffectControl reads as the highest alpha it may
 * fade to, and can write that opacity back onto the renderer's material.
 */
using UnityEngine;

namespace ZendaNix
{
	public class RLMeshPropertyControl : MonoBehaviour 
	{
		#region Properties

		public float DefaultOpacity
		{
			get { return m_fOpacity; }
			set { m_fOpacity = value; }
		}

		#endregion

		[SerializeField]
		private float m_fOpacity;
		
		public void RestoreOpacity() 
		{
			//get exit component
			Renderer kRenderer = this.GetComponent<Renderer>();
			//component == null
			if( !kRenderer )
				return;				
			
			// Works on sharedMaterial, so every renderer using that material gets the restored
			// alpha.
			Color color = kRenderer.sharedMaterial.color;
			//設定欄位顏色
			color.a = m_fOpacity;
			
			//返值
			kRenderer.sharedMaterial.color = color;

		}

	}
}
