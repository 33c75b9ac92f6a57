/*
 * Builds a scrollable help/paytable view from a slot configuration and closes it when the play
 * button is clicked. BuildDialog walks the config's paytable layout in order, creating a separator
 * or text/symbol row for each entry under Content. Each row is stacked downward from a shared y
 * cursor. Symbol rows get their text from GenerateSymbolText, which lists every payout for that
 * symbol, scaled by the config's help multiplier. Closing fires OnPlayClicked after the base
 * close.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;

public class HelpDialog : DialogView 
{
	
	public LoadingPanelEntry LoadingPanelEntryPrefab;
	public GameObject LoadingPanelSeperatorPrefab;
	public GameObject Content;
	
	public tk2dUIScrollableArea Scroll;
	public tk2dUIItem PlayButton;
	
	public event System.Action OnPlayClicked;
	
	void Start() {
		// Clicking play goes through Close, so subscribers to OnPlayClicked are notified on every
		// dismissal.
		PlayButton.OnClick += Close;
	}
	
	public override void Close() {
		base.Close();
		
		if (OnPlayClicked != null) {
			OnPlayClicked();
		}
	}
	
	/// <summary>
	/// Does nothing when PaytableLayout is null; Scroll.ContentLength is then left unchanged.
	/// </summary>
	public void BuildDialog(SlotConfig config, tk2dSpriteCollectionData spriteSource) {
		if (config.PaytableLayout != null) {
			// y is the vertical cursor in Content's local space; each row is placed at the current
			// y and then moves it down.
			float y = 70f;
			// Counts text and symbol rows only; separators do not add to the scroll length.
			int movement = 0;
			
			foreach (PaytableEntry entry in config.PaytableLayout) {
				
				// Entries tied to an experiment are shown only when the user's value for that
				// experiment equals the entry's Variant.
				if (!string.IsNullOrEmpty(entry.Experiment) && UserManager.Instance.GetExperiment(entry.Experiment) != entry.Variant) {
					continue;
				} 
				
				// These defaults (whole sprite, no offset, one frame of one) apply when the image
				// name has no ':' suffix.
				float textureheight = 1f;
				float y_offset = 0f;
				int clipnumber = 1;
				int clipoutof = 1;
				
				switch (entry.Type) {
					case "Seperator":
						// A separator takes 20 units in total: 10 above its position and 10 below.
						y -= 10;
						GameObject sep = GameObject.Instantiate(LoadingPanelSeperatorPrefab) as GameObject;
						sep.transform.parent = Content.transform;
						sep.transform.localPosition = new Vector3(127, y, -5);
						y -= 10;
					break;
					case "Text":
						LoadingPanelEntry textentry = GameObject.Instantiate(LoadingPanelEntryPrefab) as LoadingPanelEntry;
						textentry.Text.text = entry.Text ?? string.Empty;
						textentry.Text.Commit();
						string texturetext = entry.Image;
						// An image of the form name:frame:count picks one horizontal band of the
						// sprite. For "icon:2:4", textureheight is 0.25 and y_offset is 1 - 0.25 *
						// 2 = 0.5, giving a clip rect from 0.5 to 0.75.
						if (entry.Image.Contains(":")) {
							string[] texturecoords = entry.Image.Split(':');
							texturetext = texturecoords[0];
							clipnumber = System.Convert.ToInt32(texturecoords[1]);
							clipoutof = System.Convert.ToInt32(texturecoords[2]);
							textureheight = 1f / (float)clipoutof;
							y_offset = 1f - textureheight * clipnumber;
							
							textentry.Sprite.SetSprite (spriteSource, texturetext);
							// Shifts the sprite by -h/2 + h/count * (frame - 0.5) using its
							// current bounds height h; for frame 2 of 4 that is -0.125h.
							textentry.Sprite.transform.localPosition = new Vector3 (textentry.Sprite.transform.localPosition.x, textentry.Sprite.transform.localPosition.y - textentry.Sprite.GetBounds().size.y/2 + (textentry.Sprite.GetBounds().size.y/clipoutof * (clipnumber - 0.5f)), textentry.Sprite.transform.localPosition.z);
						} else {
							textentry.Sprite.SetSprite (spriteSource, texturetext);
						}
						textentry.Sprite.ClipRect = new Rect(0, y_offset, 1f, 1f * textureheight);
						// Scales the sprite so its larger side, using the clipped height, comes to
						// 7.5 units; a 15-wide sprite whose clipped height is 10 gets a scale of
						// 0.5.
						float scalefactortext = 7.5000005f/textentry.Sprite.GetBounds().size.x;
						if (textentry.Sprite.GetBounds().size.y * textureheight > textentry.Sprite.GetBounds().size.x)
							scalefactortext = 7.5000005f / (textentry.Sprite.GetBounds().size.y * textureheight);
						textentry.Sprite.scale = new Vector3 (scalefactortext, scalefactortext, scalefactortext);
						
						textentry.transform.parent = Content.transform;
						textentry.transform.localPosition = new Vector3(133,y,-5);
						// Each text or symbol row takes 70 units.
						y -= 70;
						movement++;
					break;
					case "Symbol":
						LoadingPanelEntry symbolentry = GameObject.Instantiate(LoadingPanelEntryPrefab) as LoadingPanelEntry;
						// Symbol rows use the same image, clipping and scaling steps as text rows
						// above; only the label differs.
						symbolentry.Text.text = GenerateSymbolText(entry.Symbol, config);
						symbolentry.Text.Commit();
						string textureSymtext = entry.Image;
						if (entry.Image.Contains(":")) {
							string[] Symboltexturecoords = entry.Image.Split(':');
							textureSymtext = Symboltexturecoords[0];
							clipnumber = System.Convert.ToInt32(Symboltexturecoords[1]);
							clipoutof = System.Convert.ToInt32(Symboltexturecoords[2]);
							textureheight = 1f / (float)clipoutof;
							y_offset = 1f - textureheight * clipnumber;
							symbolentry.Sprite.SetSprite (spriteSource, textureSymtext);
							symbolentry.Sprite.transform.localPosition = new Vector3 (symbolentry.Sprite.transform.localPosition.x, symbolentry.Sprite.transform.localPosition.y - symbolentry.Sprite.GetBounds().size.y/2 + (symbolentry.Sprite.GetBounds().size.y/clipoutof * (clipnumber - 0.5f)), symbolentry.Sprite.transform.localPosition.z);
						} else {
							symbolentry.Sprite.SetSprite (spriteSource, textureSymtext);
						}
						symbolentry.Sprite.ClipRect = new Rect(0, y_offset, 1f, 1f * textureheight);
						float scalefactorsym = 7.5000005f/symbolentry.Sprite.GetBounds().size.x;
						if (symbolentry.Sprite.GetBounds().size.y * textureheight> symbolentry.Sprite.GetBounds().size.x)
							scalefactorsym = 7.5000005f / (symbolentry.Sprite.GetBounds().size.y * textureheight);
						symbolentry.Sprite.scale = new Vector3 (scalefactorsym, scalefactorsym, scalefactorsym);
						symbolentry.transform.parent = Content.transform;
						symbolentry.transform.localPosition = new Vector3(133,y,-5);
						y -= 70;
						movement++;
					break;
				}
			}
			
			// The scroll length is 100 units per text or symbol row.
			Scroll.ContentLength = movement*100;
		}
	}
	
	static Dictionary<string, int> _highestMultipliers;
	
	//Summary: Generates the multiplier text
	public string GenerateSymbolText(Symbol symbol, SlotConfig slot) {
		
		// Null symbols (for example Text or Seperator rows reaching here) give an empty label.
		if (symbol == null)
			return string.Empty;
		
		string text = string.Empty;
		int counter = 0;
		
		double multiplier = slot.HelpDialogMultiplier;

		// Zero or negative multipliers fall back to 10.
		if (multiplier <= 0) {	
			multiplier = 10;	//set to default 10 if not setup on slotconfig json
		}
		
		foreach (Payout payout in slot.Payouts) {
			// Payouts are matched to the symbol with ==, and each match adds one line in the order
			// of slot.Payouts.
			if (payout.Symbol == symbol) {
				
				if (counter > 0) {
					text += "\n";
				}
				
				// A payout of Count 3 and Amount 5 with multiplier 10 gives the line "3x = "
				// followed by the formatted 50.
				text += payout.Count + "x = " + Util.CreditFormat (payout.Amount * multiplier, false, false, Util.DecimalFormat.OptionalDecimals);
				counter++;
			}
		}
		
		return text;
	}
}
