/*
 * Draws a texture in place of the system mouse pointer, kept in one object that persists across
 * scene loads. Instance creates that object on demand, while Awake adopts the first copy placed in
 * a scene and destroys later ones. Setting CurrentType to a type with a texture hides the system
 * cursor and enables the component, so Update tracks the mouse and OnGUI draws the texture.
 * Setting it to Default shows the system cursor again, and each level load resets it to Default.
 */
using UnityEngine;

public class Cursor : MonoBehaviour
{
	private static GameObject instanceObject;
    private static Cursor instance = null;
	private TypeEnum currentType;
	private bool isActiveInstance;
	/// <summary>
	/// Indexed by TypeEnum value and sized by Count; the Default entry has no texture.
	/// </summary>
	private CursorData[] cursorData = new CursorData[(int)TypeEnum.Count];
	private Rect cursorRect = new Rect(0, 0, 0, 0);

	public enum TypeEnum
	{
		Default,
		Hand,
		TrackNorthSouth,
		Count
	}

	private struct CursorData
	{
		public Texture texture;
		public Vector2 activePointOffset;
	}

	private Cursor()
	{
	}

	private void Start()
	{
		cursorData[(int)TypeEnum.Hand].texture = (Texture)ResourceLoader.Instance.Get("gui/Cursors/hand");
		cursorData[(int)TypeEnum.Hand].activePointOffset = new Vector2(5f, 2f);

		cursorData[(int)TypeEnum.TrackNorthSouth].texture = (Texture)ResourceLoader.Instance.Get("gui/Cursors/track_ns");
		cursorData[(int)TypeEnum.TrackNorthSouth].activePointOffset = new Vector2(15f, 15f);

		cursorData[(int)TypeEnum.Default].activePointOffset = new Vector2(0f, 0f);
	}

	private void Update()
	{ 
        Vector3 mousePos = Input.mousePosition;
        // Subtracting the offset puts the texture's active point, not its top-left corner, under
        // the mouse.
        cursorRect.x = mousePos.x - cursorData[(int)currentType].activePointOffset.x;
        // GUI coordinates start at the top-left and mouse coordinates at the bottom-left, so y is
        // flipped: with a screen height of 600, mouse y 100 and offset 15, the rect's y is 485.
        cursorRect.y = Screen.height - mousePos.y - cursorData[(int)currentType].activePointOffset.y;
	}

	public static Cursor Instance
	{
		get
		{
			if (instanceObject == null)
			{
				instanceObject = new GameObject("Cursor Instance");
				DontDestroyOnLoad(instanceObject);
				instance = instanceObject.AddComponent(typeof(Cursor)) as Cursor;
                instance.isActiveInstance = true;
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (instance == null)
		{	
			instanceObject = this.gameObject;
			DontDestroyOnLoad(instanceObject);
			instance = this;
			isActiveInstance = true;
		}
        else if (!this.isActiveInstance)
		{
			Debug.Log("Destroying duplicated Cursor object");
			GameObject.Destroy(this.gameObject);
		}
	}

	public TypeEnum CurrentType
	{
		get
		{
			return currentType;
		}
		set
		{
			// Count only sizes the array, so it is rejected as a type.
			if (currentType != value && value != TypeEnum.Count)
			{
				currentType = value;
				if (currentType == TypeEnum.Default)
				{
					Screen.showCursor = true;
					enabled = false;
				}
				else if (cursorData[(int)currentType].texture != null)
				{
					Screen.showCursor = false;
					enabled = true;

					cursorRect.width = cursorData[(int)currentType].texture.width;
					cursorRect.height = cursorData[(int)currentType].texture.height;
				}

				// Repositions the rect at once so the next OnGUI draws it in the right place.
				Update();
			}
		}
	}

	private void OnGUI()
	{
		if (currentType != TypeEnum.Default)
		{
			// A negative depth draws the cursor in front of GUI layers with higher depth values.
			GUI.depth = -2001;
			GUI.DrawTexture(cursorRect, cursorData[(int)currentType].texture);
		}
	}

	/// <summary>
	/// Gets the dimensions of the full cursor image to be rendered.
	/// </summary>
	public Vector2 Size {
		get {
			Texture texture = cursorData[(int)currentType].texture;
			Vector2 size = new Vector2(0f, 0f);
			if (texture != null)
			{
				size.x = texture.width;
				size.y = texture.height;
			}
			return size;
		}
	}

	/// <summary>
	/// Gets the offset from the top-left point of the cursor graphic for the active point of the cursor type.
	/// </summary>
	public Vector2 ActivePointOffset {
		get {
			return cursorData[(int)currentType].activePointOffset;
		}
	}

	//When we're switching to a new level, set cursor type to default.
	private void OnLevelWasLoaded(int level) 
	{
		CurrentType = TypeEnum.Default;
	}
}
