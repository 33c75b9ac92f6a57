/*
 * Asks the player to rate a machine from one to five and pays a credit reward for answering. Init
 * shows the machine's lobby card and logs the view. Choosing a rating enables the action button,
 * whose click records the machine as rated, grants and saves the reward, logs the rating and
 * raises OnAward. The X button instead records the dismissal time and logs a cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPSDialog : DialogView
{
	public tk2dSlicedSprite Background;
	public tk2dSprite Image;
	
	public tk2dTextMesh TitleText;
	public TabSet RadioButtons;
	
	public tk2dUIItem ActionButton;
	public tk2dUIItem XButton;
	
	private System.Action ClickAction;
	
	private string MachineName;
	private double SpinCount;
	private int Rating;
	
	public event System.Action OnAward;
	
	// How much we award the player for this survey. Actual value comes from config.
	private double Reward = 3000;
	
	void Start()
	{
		XButton.OnClick += XButton_Click;

		GenericButton actionButton = ActionButton.GetComponent<GenericButton>();
		// The grey background marks the action button as not yet enabled; OnRadioButtonClicked
		// checks for it.
		actionButton.SetBackground("ui_button_chrome_gray");
		
		RadioButtons.TabClick += this.OnRadioButtonsClicked;
		
		// get reward value from config
		double rewardValue = Engine.GameConfig.Instance.ManagedGameConfig.NPSSurveyReward;
		// A negative configured value keeps the default of 3000.
		if( rewardValue >= 0 )
		{
			Reward = rewardValue;
		}
	}
	
	public void Init( string machineName, double spinCount  )
	{
		MachineName = machineName;
		SpinCount = spinCount;
		
		if( Util.RemoteLobbyCardMap.ContainsKey( MachineName ) )
		{
			var tex = Util.RemoteLobbyCardMap[ MachineName ];
			// When the map has the machine but its texture is null, the image is left unchanged.
			if ( tex != null )
			{
				Image.SwitchToTexture( tex );	
			}
		}
		else
		{
			Image.SetSprite( MachineName );
		}
		
		StatsManager.Instance.LogEvent( "rateMachineDialogView", new Dictionary<string, object>{
				{ "machine", MachineName }
			} );
	}
	
	public void OnRadioButtonsClicked( object sender, TabEventArgs e )
	{
		// convert tab selection into numerical rating
		this.OnRadioButtonClicked( e.Tab );
	}
	
	public void OnRadioButtonClicked( Tab tabClicked )
	{
		// Tabs 0 to 4 map to ratings 1 to 5; a tab outside the first five leaves the rating at 1.
		int rating = 1;
		
		// convert tab to rating
		if ( tabClicked == RadioButtons.Tabs[ 0 ] ) { rating = 1; }
		else if ( tabClicked == RadioButtons.Tabs[ 1 ] ) { rating = 2; }
		else if ( tabClicked == RadioButtons.Tabs[ 2 ] ) { rating = 3; }
		else if ( tabClicked == RadioButtons.Tabs[ 3 ] ) { rating = 4; }
		else if ( tabClicked == RadioButtons.Tabs[ 4 ] ) { rating = 5; }
		
		Rating = rating;

		GenericButton actionButton = ActionButton.GetComponent<GenericButton>();
        // Only the first rating hooks the click handler; switching to yellow stops later rating
        // changes from subscribing it again.
        if (actionButton.BackgroundId == "ui_button_chrome_gray")
        {
            ActionButton.OnClick += ActionButton_Click;
            actionButton.SetBackground("ui_button_chrome_yellow");
        }
	}
	
	private void XButton_Click()
	{
		Engine.User user = UserManager.Instance.User;

		// Stored as seconds elapsed from DateTime.MinValue to the current UTC time.
		user.SetResource( "NPSDismissedTime", (System.DateTime.UtcNow - DateTime.MinValue).TotalSeconds );

		StatsManager.Instance.LogEvent( "rateMachineDialogCancel", new Dictionary<string, object>{
				{ "machine", MachineName }
			} );
		
		OnClose();
	}
	
	private void ActionButton_Click()
	{
		Engine.User user = UserManager.Instance.User;
		
		// mark machine as already rated, even for entries that have 0 star ratings
		user.UpdateResource( new Engine.Resource(){ Name = MachineName + "_NPSRated", Count = 1 } );
		
		// award player for survey
		UserManager.Instance.User.Credits += Reward;
		// The reward credits are saved before the stats, the OnAward event and the coin effect
		// run.
		UserManager.Instance.Save( true );
		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "npsSurvey", Reward);

		// isFeatured is true only when the user's "isFeatured" resource count is exactly 1.
		StatsManager.Instance.LogEvent( "rateMachineDialogCompleted", new Dictionary<string, object>{
				{ "rating", Rating },
				{ "machine", MachineName },
				{ "spinsPriorToReview", SpinCount },
				{ "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 },
			} );
		
		// call event
		if ( OnAward != null ) { OnAward(); }

		LobbyBaseBehaviour lobbyView = (LobbyBaseBehaviour)FindObjectOfType( typeof( LobbyBaseBehaviour) );
		if (lobbyView) {
			// The coin animation only plays when a lobby view exists in the scene.
			lobbyView.EmitCoinDoobers();
		}
		
		OnClose();
	}
	
	private void OnClose()
	{
		base.Close();
	}
}
