/*
 * Draws many colored squares as quads of one mesh. Each Spot owns four consecutive vertices and
 * two triangles in shared arrays. The list of live spots decides which slots are filled, and
 * removed spots are parked in a second list until the next UpdateMesh. Awake must run first to
 * create the mesh and the first 500 slots. AddSpot and RemoveSpot then edit the arrays, and
 * UpdateMesh compacts spots into the lowest slots and pushes vertices, colors and bounds to the
 * mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combines multi-colored quads into one mesh.
/// Useful for performance to draw a lot of quads.
/// </summary>
public class MulticolorMarker : MonoBehaviour {

    /// <summary>
    /// A quad's data plus its slot: slot is index-1, counted in quads, so its four vertices start
    /// at (index-1)*4.
    /// </summary>
    public class Spot {

        public Vector3 pos;
        public float scale;
        public Color32 color;
        // Zero means unused. Positive means on mesh. Negative means deleted.
        public int index;

        /// <summary>
        /// For a positive index, writes a square 2*scale wide centered on pos and sets all four
        /// colors. For a negative index, it collapses the four vertices of slot -index-1 onto pos
        /// so the quad has no area, and leaves the colors as they were. Example: index 3 and index
        /// -3 both address vertices 8 to 11.
        /// </summary>
        public void Update( Vector3[] vertices, Color32[] colors32 ) {
            if ( index > 0 ){
                int i0 = (index-1)*4;
                int i1 = i0 + 1;
                int i2 = i1 + 1;
                int i3 = i2 + 1;
                
                Vector3 right = Vector3.right * scale;
                Vector3 up = Vector3.up * scale;
                vertices[i0] = pos - right - up;
                vertices[i1] = pos - right + up;
                vertices[i2] = pos + right + up;
                vertices[i3] = pos + right - up;
                
                colors32[i0] = colors32[i1] = colors32[i2] = colors32[i3] = color;
            }else{
                int i0 = (-index-1)*4;
                int i1 = i0 + 1;
                int i2 = i1 + 1;
                int i3 = i2 + 1;
                
                vertices[i0] = vertices[i1] = vertices[i2] = vertices[i3] = pos;
            }
        }
    }
    
    /// <summary>
    /// Yields only spots whose index is positive.
    /// </summary>
    public IEnumerable<Spot> Spots {
        get {
            foreach ( var spot in spots ) if ( spot.index > 0 )
                yield return spot;
        }
    }
    
    /// <summary>
    /// Counts every node in the live list, with no index check, unlike Spots.
    /// </summary>
    public int SpotsCount {
        get {
            return spots.Count;
        }
    }
    
    /// <summary>
    /// Spots on the mesh; after UpdateMesh their slots follow list order.
    /// </summary>
    LinkedList<Spot> spots = new LinkedList<Spot>();
    /// <summary>
    /// Spots taken off the mesh, newest first; AddSpot can reuse their slots until UpdateMesh
    /// clears this list.
    /// </summary>
    LinkedList<Spot> removed_spots = new LinkedList<Spot>();
    
    Mesh mesh;
    /// <summary>
    /// Number of quad slots in the arrays.
    /// </summary>
    int capacity;
    int capacity_increment = 500;
    
    Vector3[] vertices;
    Color32[] colors32;
    Vector2[] uv;
    int[] triangles;
    
    /// <summary>
    /// Adds a renderer and filter if missing, then gives the filter a mesh of its own and allocates
    /// the first slots.
    /// </summary>
    void Awake () {
        if ( GetComponent<Renderer>() == null ) gameObject.AddComponent<MeshRenderer>();
        MeshFilter filter = GetComponent<MeshFilter>();
        if ( filter == null ) filter = gameObject.AddComponent<MeshFilter>();
        
        mesh = new Mesh();
        filter.sharedMesh = mesh;
        Resize( capacity_increment );
    }

    /// <summary>
    /// Resizes every array to new_capacity quads: four vertices, colors and uvs and six triangle
    /// indices per quad. Only slots from the old capacity upward get uvs and triangles. Their
    /// vertices stay at zero, so they draw as zero-area triangles until a spot takes them.
    /// </summary>
    void Resize( int new_capacity ) {
        if ( capacity == new_capacity ) return;
        
        int nc4 = new_capacity * 4;
        int nc2 = new_capacity * 2;
        System.Array.Resize(ref vertices, nc4  );
        System.Array.Resize(ref colors32, nc4  );
        System.Array.Resize(ref uv, nc4 );
        System.Array.Resize(ref triangles, nc2 * 3 );
        // Clearing drops the old triangles so the resized vertex array can be assigned. UpdateMesh
        // then sets vertices before the triangles below, so every triangle index falls within the
        // vertex count.
        mesh.Clear();

        var uv0 = new Vector2(0, 0);
        var uv1 = new Vector2(0, 1);
        var uv2 = new Vector2(1, 1);
        var uv3 = new Vector2(1, 0);
        
        for ( int i = capacity; i < new_capacity; i++ ) {
            int vi0 = i*4;
            int vi1 = vi0 + 1;
            int vi2 = vi1 + 1;
            int vi3 = vi2 + 1;
            
            uv[vi0] = uv0;
            uv[vi1] = uv1;
            uv[vi2] = uv2;
            uv[vi3] = uv3;

            // Two triangles per quad, 0-1-2 and 0-2-3, wound clockwise when viewed looking along
            // +z.
            int ti0 = i*6;
            int ti1 = ti0 + 3;
            triangles[ti0] = vi0;
            triangles[ti0 + 1] = vi1;
            triangles[ti0 + 2] = vi2;
            triangles[ti1] = vi0;
            triangles[ti1 + 1] = vi2;
            triangles[ti1 + 2] = vi3;
        }
        
        UpdateMesh();
        
        mesh.uv = uv;
        mesh.triangles = triangles;
        
        // Set last because the loop above starts from the old capacity.
        capacity = new_capacity;
    }
    
    /// <summary>
    /// Three passes. Pass 1 rewrites each quad at its current slot. Pass 2 negates each index and
    /// collapses the quad at that old slot. Pass 3 renumbers from 1 in list order and rewrites.
    /// Example: after the spot in slot 0 of three is removed, the rest hold indices 2 and 3. Pass 2
    /// collapses slots 1 and 2, and pass 3 writes them to slots 0 and 1, leaving slot 2 collapsed.
    /// </summary>
    public void UpdateMesh () {
        foreach ( var spot in spots )
            spot.Update( vertices, colors32 );
        
        removed_spots.Clear();
        
        foreach ( var spot in spots ) {
            spot.index = -spot.index;
            spot.Update( vertices, colors32 );
        }
        
        int index = 1;
        foreach ( var spot in spots ) {
            spot.index = index;
            spot.Update( vertices, colors32 );
            index++;
        }
        
        mesh.vertices = vertices;
        mesh.colors32 = colors32;

        // Bounds come only from the quads of listed spots, starting with a zero-size box at the
        // first corner found. With no spots, the mesh gets an empty box at the origin.
        bool bounds_set = false;
        Bounds bound = new Bounds();
        for ( var item = spots.Last; item != null; item = item.Previous ) {
            int i = item.Value.index;
            if ( i < 0 ) break;
            
            int vi0 = (i-1)*4;
            int vi1 = vi0 + 1;
            int vi2 = vi1 + 1;
            int vi3 = vi2 + 1;
            
            if ( bounds_set ) {
                bound.Encapsulate(vertices[vi0]);
                bound.Encapsulate(vertices[vi1]);
                bound.Encapsulate(vertices[vi2]);
                bound.Encapsulate(vertices[vi3]);
            }else{
                bound = new Bounds(vertices[vi0], Vector3.zero);
                bound.Encapsulate(vertices[vi1]);
                bound.Encapsulate(vertices[vi2]);
                bound.Encapsulate(vertices[vi3]);
                bounds_set = true;
            }
        }
        
        mesh.bounds = bound;
    }
    
    public LinkedListNode<Spot> AddSpot( Vector3 pos, float scale, bool update_mesh = true ){
        return AddSpot(pos, scale, Color.white, update_mesh );
    }
    
    public LinkedListNode<Spot> AddSpot( Vector3 pos, float scale, Color32 color, bool update_mesh = true ){
        // Reuses the most recently removed spot while one is still parked; negating its index
        // gives back its old slot.
        var node = removed_spots.First;

        if ( node != null && node.Value.index < 0 ) {
            // Use removed data
            node.Value.index = -node.Value.index;
            removed_spots.Remove(node);
            spots.AddLast(node);
        }else{
            // UpdateMesh later renumbers this spot by its list position.
            node = spots.AddLast( new Spot() );
            node.Value.index = spots.Count + 1;
        }
        
        node.Value.pos = pos;
        node.Value.scale = scale;
        node.Value.color = color;

        // Adding the 500th spot to a 500-slot mesh resizes it to 1000.
        if ( spots.Count >= capacity ) Resize( capacity + capacity_increment );
        if ( update_mesh ) UpdateMesh();
        
        return node;
    }
    
    /// <summary>
    /// Collapses the quad in the arrays at once and parks the node. The mesh shows the change only
    /// after UpdateMesh assigns the arrays again. Passing false lets several removals share one
    /// UpdateMesh, which walks all spots three times.
    /// </summary>
    public void RemoveSpot( LinkedListNode<Spot> node, bool update_mesh = true ){
        node.Value.index = -node.Value.index;
        spots.Remove( node );
        removed_spots.AddFirst( node );
        
        node.Value.Update( vertices, colors32 );

        if ( update_mesh ) UpdateMesh();
    }
}
