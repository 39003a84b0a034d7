/*
 * Builds board cells from the 1x1 box prefab or the 1x2 rectangle prefab. Each cell gets its color
 * material on the mesh and both eyelids, is linked to its VisualCell, and is placed under root at
 * its grid position. It is also added to the current mode's cell list.
 */
using UnityEngine;
// Gère la création de nouveau gameobject
public class PrefabsManager : MonoBehaviour
{
	public GameObject boxPrefab,rectanglePrefab;
	public Material[] colorMaterials;
	public Material[] colorEyelidsMaterials;

	private GameScript _gs;
	public GameScript gs
	{
		get
		{ 
			if (_gs == null)
				_gs = FindObjectOfType<GameScript>();
			return _gs;
		}
	}

    public Transform root;

	public Cell GetBox(int colorId, int x, int y)
	{
		GameObject g = Instantiate(boxPrefab);
		// The color index wraps at 6, so both material arrays need at least 6 entries. For
		// example, BoxColors.FAILED (6) uses material 0, while InitCell still receives 6.
		g.GetComponent<MeshRenderer>().material = colorMaterials[colorId % 6];
		Cell c = g.GetComponent<Cell>();
		c.InitCell(x,y,1,1,gs.mode, g.GetComponent<VisualCell>(), colorId);
		c.eyelids[0].material = colorEyelidsMaterials[colorId % 6];
		c.eyelids[1].material = colorEyelidsMaterials[colorId % 6];
		VisualCell vc = g.GetComponent<VisualCell>();
		vc.boxCell = c;
        g.transform.SetParent(root);
		g.transform.localPosition = vc.GetWorldPosition(x, y);
		gs.mode.cells.Add(c);
		return c;
	}

	public Cell GetRectangle(int colorId, int x, int y)
	{		
		GameObject g = Instantiate(rectanglePrefab);
		g.GetComponent<MeshRenderer>().material = colorMaterials[colorId % 6];
		Cell c = g.GetComponent<Cell>();
		c.InitCell(x,y,1,2,gs.mode, g.GetComponent<VisualCell>(), colorId);
		c.eyelids[0].material = colorEyelidsMaterials[colorId % 6];
		c.eyelids[1].material = colorEyelidsMaterials[colorId % 6];
		VisualCell vc = g.GetComponent<VisualCell>();
		vc.boxCell = c;
        g.transform.SetParent(root);
        g.transform.localPosition = vc.GetWorldPosition(x, y);
		gs.mode.cells.Add(c);
		// Appends the grid position as "x;y" to the rectangle's name; boxes keep the prefab name.
		g.name+= (x + ";" + y);
		return c;
	}
}
