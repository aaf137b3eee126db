using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class Background : MonoBehaviour
{
	private List<Sprite> _shapes;
	
	private List<GameObject> _objects;
	
	private GameObject _background;
	
	private float x0 = -20f;
	
	private float y0 = -40f;
	
	private float gap = 6f;

	void Start ()
	{
		this._objects = new List<GameObject>();
		this._background = GameObject.Find ("Background");
	}
	
	public void SetShapes(List<Sprite> shapes)
	{
		if (this._shapes != null) {
			this._shapes.Clear();
			foreach (var obj in this._objects) {
				UnityEngine.Object.Destroy (obj);
			}
			this._objects.Clear();
		}
		
		this._shapes = shapes;
		
		this.PopulateInitialObjects();
	}
	
	/// <summary>
	/// The grid is 5 columns by 10 rows, 6 units apart. Odd rows are shifted 3 units right, giving
	/// x from -20 to 7 and y from -40 to 14.
	/// </summary>
	private void PopulateInitialObjects()
	{
		for (var i = 0; i < 5; i++) {
			for (var j = 0; j < 10; j++)
			{
				var obj = new GameObject("BGShape", typeof(SpriteRenderer));
				obj.transform.SetParent(_background.transform);
				var xoffset = (j % 2) * 0.5f * gap;
				obj.transform.position = new Vector3(x0 + i * gap + xoffset, y0 + j * gap, 0);
				// The shapes list must be non-empty, because Random.Range with a count of 0 yields
				// index 0, which is out of range.
				obj.GetComponent<SpriteRenderer>().sprite = this._shapes[UnityEngine.Random.Range(0, this._shapes.Count)];
				// The shapes are drawn white at 3% alpha, so they stay faint behind the UI.
				obj.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.03f);
				obj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.value * 360));
				this._objects.Add(obj);
			}
		}
	}
	
	void Update()
	{
		foreach (var obj in _objects) {
			// Each shape drifts up and right at 0.2 units per second while turning 5 degrees per
			// second.
			obj.transform.position += new Vector3(0.2f * Time.deltaTime, 0.2f * Time.deltaTime, 0);
			obj.transform.Rotate (new Vector3(0, 0, Time.deltaTime * 5f));
			// Past x = 10, which is -20 + 5 × 6, a shape jumps back 30 units in x and 12 in y. Five
			// column widths and two row heights keep the staggered grid aligned, so the drift loops
			// without gaps. Past y = 20, the top of the ten rows, it jumps back 60 units in y, so
			// the field stays on screen.
			if (obj.transform.position.x > x0 + 5f * gap)
				obj.transform.position -= new Vector3(5f * gap, 2f * gap, 0);
			if (obj.transform.position.y > y0 + 10f * gap)
				obj.transform.position -= new Vector3(0, 10f * gap, 0);
		}
	}
}
