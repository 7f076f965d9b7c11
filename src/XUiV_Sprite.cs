/// <summary>A view that shows a sprite of an atlas.</summary>
public class XUiV_Sprite : XUiView
{
	protected UISprite sprite;

	private string atlas;

	private string spriteName;

	public XUiV_Sprite(string _id) : base(_id)
	{
	}

	public string UIAtlas
	{
		get { return atlas; }
		set
		{
			atlas = value;
			isDirty = true;
		}
	}

	public override void InitView()
	{
		base.InitView();
		sprite = uiTransform.gameObject.AddComponent<UISprite>();
	}

	public override void UpdateData()
	{
		base.UpdateData();
		// InitView creates sprite, so it must run before this.
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
	}

	public override bool ParseAttribute(string _attribute, string _value, XUiController _parent)
	{
		// The base view claims its attributes first, so only names it declines reach atlas and
		// sprite.
		if (base.ParseAttribute(_attribute, _value, _parent))
		{
			return true;
		}
		switch (_attribute)
		{
			case "atlas":
				UIAtlas = _value;
				return true;
			case "sprite":
				spriteName = _value;
				return true;
		}
		return false;
	}
}
