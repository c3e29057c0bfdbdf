/*
 * Builds and draws a side panel showing where a vertical line at a fixed (x, y) passes through the
 * meshes of a Scene3D. A ray is cast straight down into every object. The hit heights are sorted
 * from the top down and paired per object into coloured column segments, each with a leader line
 * and a text mesh giving its height in scene units. CreatePreviewBorehole or UpdatePreviewBorehole
 * builds the lists that RenderPreviewBorehole draws, and ClearPreviewBorehole disposes the text
 * meshes before a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
  public class PreviewBorehole 
  {
		/// <summary>
		/// One quad per object segment, kept parallel by index with verticalBoreholeLines, the two
		/// float lists and the text meshes.
		/// </summary>
		private List<CustomVertex.PositionColored[]> verticalBorehole;
		private List<CustomVertex.PositionColored[]> verticalBoreholeLines;
		/// <summary>
		/// Normalized top height of each segment; verticalBoreholeFloatDescription holds the same
		/// height mapped to scene units.
		/// </summary>
		private List<float> verticalBoreholeFloat;
		private List<float> verticalBoreholeFloatDescription;
		private List<Mesh> verticalBoreholeMeshDescription;
		/// <summary>
		/// Scaled height of the highest hit, where the first label is placed; y1background and
		/// y2background are the scaled top and bottom of the background panel.
		/// </summary>
		private float verticalBoreholeDescriptionPosition;
    private float x;
    private float y;
		private Material material;
		private float y1background;
		private float y2background;

    /// <summary>
    /// x and y are the scene coordinates where the vertical ray is cast.
    /// </summary>
    public PreviewBorehole(float x, float y)
    {
			this.x = x;
			this.y = y;
    }

    public void ClearPreviewBorehole()
    {
			if (verticalBorehole != null)
      {
				verticalBorehole.Clear();
				verticalBoreholeLines.Clear();
				verticalBoreholeFloat.Clear();
				verticalBoreholeFloatDescription.Clear();
				// The text meshes hold device resources, so they are released here before the list
				// is emptied.
				for (int i = 0; i < verticalBoreholeMeshDescription.Count; i++) verticalBoreholeMeshDescription[i].Dispose();
				verticalBoreholeMeshDescription.Clear();
      }
    }

    /// <summary>
    /// If no object gives an even number of hits, nothing is rebuilt and the existing lists stay as
    /// they are.
    /// </summary>
    public void CreatePreviewBorehole(Device device, Scene3D scene3D, Color color)
    {
			List<DistanceColor> borehole = new List<DistanceColor>();
			preparePreviewBorehole(scene3D, borehole);
			if (borehole.Count > 0)
			{
				// The sort is descending by height (see DistanceColor.CompareTo), so entries run
				// from the top of the column down.
				borehole.Sort();
				// The emissive colour is what colours the text meshes once lighting is back on
				// during rendering.
				material = new Material();
				material.Emissive = color;
				makePreviewBorehole(device, scene3D, borehole, color);
			}
		}

		private void preparePreviewBorehole(Scene3D scene3D, List<DistanceColor> borehole)
		{
			// The ray starts at z = 2 and points down -Z. Because the direction has unit length,
			// each hit's Dist is its drop below z = 2.
			Vector3 p = new Vector3(x, y, 2.0f);
      Vector3 dir = new Vector3(0.0f, 0.0f, -1.0f);
      IntersectInformation[] allHits;

			for (int i = 0; i < scene3D.objects3D.Count; i++)
      {
				bool hit = scene3D.objects3D[i].mesh.Intersect(p, dir, out allHits);
				if (hit == true)
        {
					preparePreviewBoreholeData(allHits, borehole, scene3D.objects3D[i].color, i);
				}
			}
		}

		private void preparePreviewBoreholeData(IntersectInformation[] allHits, List<DistanceColor> borehole, Color color, int i)
		{
			// Hits are used in entry/exit pairs, so an object with an odd hit count is left out
			// entirely.
			if (allHits.Length % 2 == 0)
			{
				for (int j = 0; j < allHits.Length; j++)
				{
					// 2 - Dist turns the distance along the ray into the hit's Z height (Dist 1.5
					// gives 0.5). i is the object's index, which is used later to pair the hits.
					DistanceColor dc = new DistanceColor(i, 2.0f - allHits[j].Dist, color);
					borehole.Add(dc);
				}
			}
		}

		private void makePreviewBorehole(Device device, Scene3D scene3D, List<DistanceColor> borehole, Color color)
		{
			verticalBorehole = new List<CustomVertex.PositionColored[]>();
			verticalBoreholeLines = new List<CustomVertex.PositionColored[]>();
			System.Drawing.Font font = new System.Drawing.Font("Courier New", 1.0f, FontStyle.Bold);
			verticalBoreholeMeshDescription = new List<Mesh>();
			verticalBoreholeFloat = new List<float>();
			verticalBoreholeFloatDescription = new List<float>();
			int j;
			// c scales normalized heights into the panel, so a height equal to nmax.Z lands at
			// 1.4.
			float c = 1.4f / scene3D.nmax.Z;
			// This local x shadows the field. It is the vertical offset of the current leader
			// line: it starts just below the first label and drops 0.1 per segment, the same step
			// RenderPreviewBorehole uses between text meshes.
			float x = -0.01f;
			float aa = borehole[0].distance * c;
			verticalBoreholeDescriptionPosition = aa;
			y1background = aa;
			y2background = borehole[borehole.Count - 1].distance * c;

			// Each pass takes the highest remaining hit and the next entry with the same object
			// id, then removes both. With sorted heights and an even count per object, these form
			// an entry and its exit.
			while(borehole.Count > 0)
			{
				float a = borehole[0].distance;
				for (j = 1; j < borehole.Count; j++)
				{
					if (borehole[0].id == borehole[j].id) break;
				}

				float b = borehole[j].distance;
				// A 0.1-wide column quad from x 1.45 to 1.55 between the two scaled heights, in
				// the object's colour.
				verticalBorehole.Add(GeoUTIL.MakePolygon2D(1.45f, c * a, 1.0f, 1.55f, c * b, 1.0f, borehole[0].color.ToArgb()));
			
				// Three line segments: one across the top of the column, a horizontal stub under
				// the label, and a diagonal joining the stub to the column top.
				CustomVertex.PositionColored[] plane = new CustomVertex.PositionColored[6];
				plane[0].Color = color.ToArgb();
				plane[1].Color = color.ToArgb();
				plane[2].Color = color.ToArgb();
				plane[3].Color = color.ToArgb();
				plane[4].Color = color.ToArgb();
				plane[5].Color = color.ToArgb();
				plane[0].Position = new Vector3(1.45f, c * a, 1.0f);
				plane[1].Position = new Vector3(1.55f, c * a, 1.0f);
				plane[2].Position = new Vector3(1.1f, aa + x, 1.0f);
				plane[3].Position = new Vector3(1.35f, aa + x, 1.0f);
				plane[4].Position = new Vector3(1.35f, aa + x, 1.0f);
				plane[5].Position = new Vector3(1.45f, c * a, 1.0f);
				verticalBoreholeLines.Add(plane);
					
				// Maps the normalized height linearly back to scene units; with nmin.Z 0, nmax.Z
				// 1, min.Z 100 and max.Z 200, a height of 0.5 gives 150.
				float zz = (a - scene3D.nmin.Z) / (scene3D.nmax.Z - scene3D.nmin.Z) * (scene3D.max.Z - scene3D.min.Z) + scene3D.min.Z;
				verticalBoreholeMeshDescription.Add(Mesh.TextFromFont(device, font, zz.ToString("0.0"), 0.0f, 0.0f));
					
				verticalBoreholeFloat.Add(a);
				verticalBoreholeFloatDescription.Add(zz);

				// j starts at 1, so removing it first leaves index 0 pointing at the same entry.
				borehole.RemoveAt(j);
				borehole.RemoveAt(0);
				x -= 0.1f;
			}
			font.Dispose();
		}

    public void RenderPreviewBorehole(Device device, int width, Color color)
    {
			// Saved so the caller's world transform can be restored in finally.
			Matrix wordlTrans = device.Transform.World;
			try
			{
				device.Transform.World = Matrix.Translation(0.0f, 0.0f, -2.0f);

				// Lighting is off so the vertex colours show as given.
				device.RenderState.Lighting = false;
				device.VertexFormat = CustomVertex.PositionColored.Format;
				float sc = 0.05f;
				float px = 1.1f;
				float py = verticalBoreholeDescriptionPosition;
		
				// Background panel at a different depth from the column, covering its full height
				// plus 0.05 above and below.
				CustomVertex.PositionColored[] background = GeoUTIL.MakePolygon2D(1.09f, y2background - 0.05f, 0.5f, 1.6f, y1background + 0.05f, 0.5f, color.ToArgb());
				device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, background);

				int i;
				for (i = 0; i < verticalBorehole.Count; i++)
				{
					device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, verticalBorehole[i]);
					// The six vertices form the three lines built in makePreviewBorehole.
					device.DrawUserPrimitives(PrimitiveType.LineList, 3, verticalBoreholeLines[i]);
				}

				// Lighting comes back on so the emissive material colours the text meshes.
				device.RenderState.Lighting = true;
				device.Material = material;

				Matrix address;
				// Labels are scaled to 0.05 and the first is placed at the top hit height. Each
				// later label is moved down 0.1 in world units, matching the leader-line step.
				address = Matrix.Scaling(sc, sc, sc) * Matrix.Translation(px, py, -1.0f);

				device.Transform.World = address;
				verticalBoreholeMeshDescription[0].DrawSubset(0);
				for (int j = 1; j < verticalBoreholeMeshDescription.Count; j++)
				{
					device.Transform.World = device.Transform.World * Matrix.Translation(0.0f, -0.1f, 0.0f);
					verticalBoreholeMeshDescription[j].DrawSubset(0);
				}
			}
			catch {}
			finally
			{
				// The caller's transform and states come back even when drawing fails
				device.RenderState.Lighting = true;
				device.Transform.World = wordlTrans;
				device.Material = new Material();
			}
    }

    public void UpdatePreviewBorehole(Device device, Scene3D scene3D, Color color)
    {
			// Clearing first disposes the old text meshes before the lists are replaced.
			ClearPreviewBorehole();
			CreatePreviewBorehole(device, scene3D, color);
    }
	}

	public class DistanceColor : IComparable<DistanceColor>
	{
		public Color color;
		public int id;
		public float distance;

		public DistanceColor(int id, float distance, Color color)
		{
			this.id = id;
			this.distance = distance;
			this.color = color;
		}

    /// <summary>
    /// The comparison is reversed, so List.Sort puts larger distances first; a null argument
    /// compares as smaller.
    /// </summary>
    public int CompareTo(DistanceColor elem)
    {
      if (elem == null) return 1;
      if (distance < elem.distance) return 1;
      if (distance > elem.distance) return -1;
      return 0;
    }
	}
}
