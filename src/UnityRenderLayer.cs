/*
 * Owns one dynamic mesh and its material. Game drawing code fills it quad by quad, and DrawFinal
 * pushes it to Unity. Vertex, UV and colour buffers are allocated once at the largest size; only
 * the triangle index list is resized, in steps of X_QUADS_STEP quads above X_QUADS_MIN.
 * InitRenderLayer must run first, then each frame EndDrawing is called with the quad count,
 * followed by DrawFinal.
 */
using UnityEngine;
using Ralvelia;


public class UnityRenderLayer : MonoBehaviour {
	
	public Material material;
	public string layer_name;
	public bool ui_layer = false;
	
	public int atlas_index = 0;
	
	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;
	public Mesh mesh;
	
	public Vector3[] b_vertices;
    public Vector2[] b_UVs;
    public Color[] b_colors;
    public int[] b_triIndices;
	
	public int numTotalQuads;
	public int quadIndex;
	
	public int prevXSteps = 0;
	public bool meshReset = false;
	
	public int tile_index = -1;
	
	public int X_QUADS_MIN = 256;
	public int X_QUADS_STEP = 128;
	public int X_STEPS = 10;
	
	int[] XnumQuads;
	Vector3[][] Xvertices;
	Vector2[][] XUVs;
	Color[][] Xcolors;
	int[][] XtriIndices;
	
	public int MXnumQuads;
	public Vector3[] MXvertices;
	public Vector2[] MXUVs;
	public Color[] MXcolors;
	
	int AXnumQuads;
	Vector3[] AXvertices;
	Vector2[] AXUVs;
	Color[] AXcolors;
	int[] AXtriIndices;
	
	/// <summary>
	/// queue sets the material's render queue and, cast to RenderLayers, also the layer name.
	/// </summary>
	public void InitRenderLayer(int queue){
		
		gameObject.AddComponent("MeshFilter");
		gameObject.AddComponent("MeshRenderer");
		
		meshFilter = (MeshFilter)GetComponent(typeof(MeshFilter));
		meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		
		renderer.material = material;
		renderer.material.renderQueue = queue;
		
		mesh = meshFilter.mesh;
		
		layer_name = ((RenderLayers)queue).ToString();
		
		InitXArrays2();
		InitializeMeshArrays();
		
	}
	
	public void SetGameLayer(){
		gameObject.layer = 0;
	}
	
	public void SetOverlayLayer(){
		gameObject.layer = 8;
	}
	
	public void SetSkyLayer(){
		gameObject.layer = 9;
	}
	
	public void SetStoryLayer(){
		gameObject.layer = 10;
	}
	
	public void SetTexture(Texture new_texture, bool down_scale = false){
		renderer.material.mainTexture = new_texture;
	}
	
	public void InitializeMeshArrays() {
	
		// We don't make mesh vertices here, Unity bounds checks the mesh in Preview window
		// but it works, they're not there yet when first drawn.
		
        mesh.vertices = b_vertices;
	    mesh.uv = b_UVs;
	    mesh.colors = b_colors;
	    mesh.triangles = b_triIndices;

    }
	
	public void InitXArrays2(){
		// starts out with 256 quads
		
		MXnumQuads = X_QUADS_MIN+(X_STEPS-1)*X_QUADS_STEP;
		MXvertices = new Vector3[MXnumQuads*4];
		MXUVs = new Vector2[MXnumQuads*4];
		MXcolors = new Color[MXnumQuads*4];

		AXvertices = MXvertices;
		AXUVs = MXUVs;
		AXcolors = MXcolors;
		
		ResetAXArrays(0);
		
		prevXSteps = 0;
		meshReset = true;
		
		b_vertices = AXvertices;
		b_UVs = AXUVs;
		b_colors = AXcolors;
		b_triIndices = AXtriIndices;
		
	}
	
	public void EndDrawing(int qI){
		
		quadIndex = qI;
		
		int tI = 0;
		
		if(quadIndex>X_QUADS_MIN){
			// Rounds up to whole steps, capped at X_STEPS-1. Example: 300 quads gives
			// (300-256+127)/128 = 1, so 384 quads; 256 or fewer gives step 0, so 256 quads.
			tI = (quadIndex-X_QUADS_MIN+(X_QUADS_STEP-1))/X_QUADS_STEP;
			if(tI>=X_STEPS){
				tI = X_STEPS-1;
			}
		}
		
		numTotalQuads = X_QUADS_MIN+(tI)*X_QUADS_STEP;
	
		
		// Zeroes x and y of quads from the drawn count up to the list size, so leftover geometry
		// from earlier frames collapses to a point.
		ZeroOutQuads();
		
		
		// Triangles are rebuilt only when the step changes; meshReset then makes DrawFinal clear
		// the mesh and upload the new indices.
		if(prevXSteps!=tI){
			
			meshReset = true;
			
			// check to see if the index list is more than quads needed
			ResetAXArrays(tI);

			
		}else{
			meshReset = false;
		}
		
		prevXSteps = tI;
		
		b_vertices = AXvertices;
		b_UVs = AXUVs;
		b_colors = AXcolors;
		b_triIndices = AXtriIndices;
		
	}
	
	public void ResetAXArrays(int quad_steps){
		
		quad_steps = Mathf.Min(quad_steps,X_STEPS-1);
		
		AXnumQuads = X_QUADS_MIN+(quad_steps)*X_QUADS_STEP;
		AXtriIndices = new int[AXnumQuads*6];
		for(int i=0;i<AXnumQuads;i++){
			// for every quad in this step...
			// update the tri index...
			
			AXtriIndices[i*6] = i*4;
			AXtriIndices[i*6+1] = i*4+1;
			AXtriIndices[i*6+2] = i*4+3;
			AXtriIndices[i*6+3] = i*4+3;
			AXtriIndices[i*6+4] = i*4+1;
			AXtriIndices[i*6+5] = i*4+2;
			
		}
		
	}
	
	public void ZeroOutQuads(){
		
		int quad_i = 0;
		
		for(int i=quadIndex;i<numTotalQuads;i++){
			quad_i = i*4;
			this.MXvertices[quad_i+0].x = 0;
			this.MXvertices[quad_i+1].x = 0;
			this.MXvertices[quad_i+2].x = 0;
			this.MXvertices[quad_i+3].x = 0;
			this.MXvertices[quad_i+0].y = 0;
			this.MXvertices[quad_i+1].y = 0;
			this.MXvertices[quad_i+2].y = 0;
			this.MXvertices[quad_i+3].y = 0;
		}
		
	}
	
	public void DrawFinal(){

		// When the index list has not changed, only vertex, UV and colour data are uploaded again.
		if(meshReset){
			mesh.Clear();
		}
		
        mesh.vertices = b_vertices;
	    mesh.uv = b_UVs;
	    mesh.colors = b_colors;
		
		if(meshReset){
	    	mesh.triangles = b_triIndices;
		}
		
	}
	
}
