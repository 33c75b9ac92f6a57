/*
 * Animates one slot reel column as a ring of symbol views covering the visible rows plus buffer
 * rows above and below. While VelocityY is non-zero, Update scrolls every view each frame, wraps
 * any view that leaves the strip to the other end, and refills it from ReelSymbols through a
 * moving CurrentIndex. StopAt records StopIndex and jumps CurrentIndex so the strip refills ending
 * on the stop row; Update then halts, snaps the views and raises OnReelStopped. Active
 * super-symbol buffs can replace refilled tiles and force a MustPassIndex that delays the stop
 * jump. Init, then SetPosition, must run before Spin and StopAt; settle curves, row shifts and
 * shakes run through HOTween or Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;



public class SimpleReelView : MonoBehaviour
{
    /// <summary>
    /// The collider's size sets the layout: size.x becomes the symbol width, and size.y is the reel
    /// height divided evenly among the visible rows.
    /// </summary>
    public BoxCollider Box;
    public Transform SymbolHolder;
    public SimpleSymbol SymbolViewPrefab;
    
    /// <summary>
    /// Copied into each symbol view only when Init builds the strip, so later changes do not reach
    /// existing views.
    /// </summary>
    public tk2dSpriteCollectionData SymbolArtSet { get; set; }

    public Action<SimpleReelView> OnReelStopped { get; set; }
    /// <summary>
    /// The sign gives the direction. Positive moves views down (y decreases) and pulls lower
    /// ReelSymbols indices; zero means the reel is idle and only a settle curve may run.
    /// </summary>
    public float VelocityY;
    /// <summary>
    /// Symbols waiting here are handed out before any strip symbol, and the stop check in Update
    /// waits until the queue is empty.
    /// </summary>
    public Queue<WeightedSymbol> StopQueue { get; protected set; }
    public List<WeightedSymbol> ReelSymbols { get; protected set; }
    public int StartIndex { get; protected set; }
    public int CurrentIndex { get; protected set; }
    public int StopIndex { get; protected set; }
    /// <summary>
    /// Set by a super-symbol tease; while it is not -1, StopAt and Update hold off the jump to the
    /// stop target until CurrentIndex reaches this index.
    /// </summary>
    public int MustPassIndex { get; protected set; }
    public int ReelIndex { get; protected set; }
    public int VisibleSymbolHeight { get; protected set; }
    /// <summary>
    /// The number of hidden rows kept above and below the visible area, so a view can be refilled
    /// off screen before it scrolls into view.
    /// </summary>
    protected int BUFFER_SYMBOL_COUNT = 1;

    protected List<SimpleSymbol> SymbolViews { get; set; }
    protected float SymbolWidth { get; set; }
    protected float SymbolHeight { get; set; }
    protected float HalfSymbolHeight { get; set; }
    protected float ReelHeight { get; set; }
    protected float ExtendedReelHeight { get; set; }
    /// <summary>
    /// Update copies this into VelocityY only after a frame's movement, so speed changes take
    /// effect on the next frame.
    /// </summary>
    protected float NextVelocity { get; set; }
    /// <summary>
    /// When this is 2, the stop jump keeps CurrentIndex's parity (see JumpToStopTargetIndex).
    /// </summary>
    protected int ModAlignSwaps { get; set; }

    protected int CenterSymbolIndex { get; set; }
    protected AnimationCurve FollowingCurve { get; set; }
    protected float ElapsedCurveTime { get; set; }
    protected float CurveStopTime { get; set; }
    protected Action OnCurveCompleteCallback { get; set; }

    protected Spin LastSpin;
    protected SlotConfig SlotConfig;
    
    /// <summary>
    /// Creates StopQueue, which Init does not create. Unity runs Start before the first Update, so
    /// the queue exists by the time the reel scrolls.
    /// </summary>
    protected void Start()
    {
        StopQueue = new Queue<WeightedSymbol>();
    }

    /// <summary>
    /// The geometry must be derived before CreateSymbolStrip, because the strip size and
    /// ExtendedReelHeight both depend on BUFFER_SYMBOL_COUNT.
    /// </summary>
    public void Init(List<WeightedSymbol> reelSymbols, int visibleSymbolHeight, int reelIndex, SlotConfig config)
    {


        if (Box == null)
            Debug.LogError("Bounds not set for Machine Reel");
        if (SymbolViewPrefab == null)
            Debug.LogError("SymbolView Prefab not set for Machine Reel");
        if (SymbolHolder == null)
            Debug.LogError("SymbolHolder not set for Machine Reel");


        ReelSymbols = reelSymbols;
        ReelIndex = reelIndex;
        StartIndex = -1;
        MustPassIndex = -1;

        VisibleSymbolHeight = visibleSymbolHeight;
        CenterSymbolIndex = VisibleSymbolHeight / 2;
        ModAlignSwaps = config.ModulusAlignedSwaps;
        

        var bounds = Box.size;
        ReelHeight = bounds.y;
        SymbolWidth = bounds.x;
        // For example, a Box height of 300 with 3 visible rows gives SymbolHeight 100 and
        // HalfSymbolHeight 50.
        SymbolHeight = ReelHeight / visibleSymbolHeight;

        HalfSymbolHeight = SymbolHeight / 2;

        SlotConfig = config;
        // Super symbols need two buffer rows, so the view count grows from visible+2 to visible+4.
        if (this.SlotConfig.SuperSymbols != null)
            this.BUFFER_SYMBOL_COUNT = 2;
        // For 3 rows, a height of 100 and a buffer of 1, this gives (3+2)*100 = 500;
        // GetVisibleIndexFromPosition measures from half of this value.
        ExtendedReelHeight = (visibleSymbolHeight + 2 * BUFFER_SYMBOL_COUNT) * SymbolHeight;




        CreateSymbolStrip();

    }

    /// <summary>
    /// Fills the views with ReelSymbols starting BUFFER_SYMBOL_COUNT above topReelIndex and places
    /// each one at its resting y. View 0 takes the top buffer row, so with a buffer of 1 and top 7,
    /// the views show indices 6, 7, 8, … (wrapped).
    /// </summary>
    public virtual void SetPosition(int topReelIndex)
    {
        CurrentIndex = topReelIndex;
        StartIndex = CurrentIndex;
        int startVisibleSymbolIndex = topReelIndex - BUFFER_SYMBOL_COUNT;
        for (int i = 0; i < SymbolViews.Count; i++)
        {
            int visibleIndex = i - BUFFER_SYMBOL_COUNT;
            SimpleSymbol symbolView = SymbolViews[i];

            symbolView.WeightedSymbol = GetSymbolSafely(startVisibleSymbolIndex + i);
            symbolView.VisibleIndex = visibleIndex;

            Vector3 spot = symbolView.transform.localPosition;
            spot.x = 0;
            spot.y = GetVisibleStopPosition(visibleIndex);
            spot.z = 0;
            symbolView.transform.localPosition = spot;

        }
    }

    /// <summary>
    /// Only sets state; Update does the moving. Clearing StopIndex stops any pending stop from
    /// firing, and StartIndex is the anchor used for tease lookups in OverrideSuperSymbol.
    /// </summary>
    public void Spin(float magnitude, Spin spin = null)
    {
        LastSpin = spin;
        StopIndex = -1;
        StartIndex = CurrentIndex;
        VelocityY = magnitude;
        NextVelocity = magnitude;
    }

    public bool IsSpinning
    {
        get
        {
            return VelocityY != 0;
        }

    }

    /// <summary>
    /// On an idle reel this reports the stop at once without moving. Otherwise the jump is done now
    /// unless a MustPassIndex is pending, in which case Update does it once that index is passed.
    /// </summary>
    public void StopAt(int topIndex)
    {
        if (!IsSpinning)
        {
            if (OnReelStopped != null)
                OnReelStopped(this);
            return;
        }

        StopIndex = WrapIndexSafely(topIndex);
        if (MustPassIndex == -1)
            JumpToStopTargetIndex();


    }

    /// <summary>
    /// Places CurrentIndex exactly one strip length (visible + 2 buffers) past StopIndex against
    /// the direction of travel. Each GetNextSymbol steps it back by one, so after every view has
    /// been refilled, CurrentIndex equals StopIndex. For example, with 3 rows, a buffer of 1,
    /// StopIndex 10 and a direction of 1, the jump goes to 15, and five pulls later it reaches 10.
    /// </summary>
    protected void JumpToStopTargetIndex()
    {
        int dir = GetDirection();
        int jumpToIndex = WrapIndexSafely(dir * BUFFER_SYMBOL_COUNT + StopIndex + dir * (VisibleSymbolHeight + BUFFER_SYMBOL_COUNT));
        // With parity alignment on, one extra step is added when the jump would change
        // CurrentIndex's parity, so the reel takes one more pull before reaching StopIndex.
        if (ModAlignSwaps == 2)
        {
            //adjust if needed so not to swap land on incorrect modulus
            if (CurrentIndex % ModAlignSwaps != jumpToIndex % ModAlignSwaps)
                jumpToIndex += dir;
        }
        CurrentIndex = jumpToIndex;
    }

    /// <summary>
    /// With directSetting, percent is the absolute new velocity; otherwise it is a factor of the
    /// current velocity. Both apply on the next frame.
    /// </summary>
    public void ScaleSpeed(float percent, bool directSetting = false)
    {
        if (directSetting)
        {
            NextVelocity = percent;
        }
        else
        {
            NextVelocity = VelocityY * percent;
        }

    }

    public void ScaleSpeedSmooth(float percent, float time)
    {
        // HOTween finds the property through the string "NextVelocity", so renaming that property
        // silently breaks this tween.
        HOTween.To(this, time, new TweenParms().Prop("NextVelocity", VelocityY * percent).Ease(EaseType.EaseInOutCirc));

    }

    public void SetSymbolImageSuffix(String suffix = "")
    {
        foreach (SimpleSymbol symbol in SymbolViews)
            symbol.SetSpriteSuffix(suffix);
    }

    public void SetSymbolTint(Color color)
    {
        foreach (SimpleSymbol symbol in SymbolViews)
            symbol.SetTint(color);
    }


    /// <summary>
    /// While idle, Update only advances a settle curve. While spinning, it moves all views,
    /// recycles those past the buffer rows, handles must-pass and stop checks after each sub-step,
    /// and finally applies NextVelocity.
    /// </summary>
    protected virtual void Update()
    {

        if (VelocityY == 0)
        {
            if (FollowingCurve != null)
                UpdateCurve();
            return;
        }
        int steps = 1;
        // Scaling by deltaTime*50 makes VelocityY the distance moved per frame at 50 fps, whatever
        // the real frame rate is.
        float stepVelocity = VelocityY * Time.deltaTime * 50; //normalized to a 50fps pan speed
        // Once a stop is pending, large moves are split so that no sub-step exceeds half a symbol
        // and the stop row cannot be skipped. For example, a move of 120 with HalfSymbolHeight 50
        // becomes 3 sub-steps of 40.
        if (StopIndex != -1 && stepVelocity > HalfSymbolHeight)
        {
            steps = Math.Max(1, Mathf.CeilToInt(stepVelocity / HalfSymbolHeight));
            stepVelocity /= steps;
        }

        for (int step = 0; step < steps; step++)
        {
            foreach (SimpleSymbol symbolView in SymbolViews)
            {
          
                var symbolPosition = symbolView.transform.localPosition;

                symbolPosition.y -= stepVelocity;
                int visibleIndex = GetVisibleIndexFromPosition(symbolPosition.y);
                // A view is recycled once it is past the last bottom buffer row (or, below, above
                // the first top buffer row). It moves one full strip length and is refilled,
                // unless a super-symbol tile takes its place.
                if (visibleIndex >= VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)
                {
                    //Translate symbol to top of strip and get next weighted symbol
                    symbolPosition.y += SymbolViews.Count * SymbolHeight;
                    visibleIndex = GetVisibleIndexFromPosition(symbolPosition.y);
                    if (!OverrideSuperSymbol(symbolView))
                        symbolView.WeightedSymbol = GetNextSymbol();
                }
                else if (visibleIndex < -BUFFER_SYMBOL_COUNT)
                {
                    //Translate symbol to bottom of strip and get next weighted symbol
                    symbolPosition.y -= SymbolViews.Count * SymbolHeight;
                    visibleIndex = GetVisibleIndexFromPosition(symbolPosition.y);
                    if (!OverrideSuperSymbol(symbolView))
                        symbolView.WeightedSymbol = GetNextSymbol();

                }
                symbolView.transform.localPosition = symbolPosition;
                symbolView.VisibleIndex = visibleIndex;
            }
      
            // The must-pass index is checked before the stop test, so a teased super symbol
            // scrolls fully through before the reel jumps to its stop target.
            if (MustPassIndex != -1)
            {
                if (CurrentIndex == MustPassIndex)
                {
                    if (StopIndex != -1)
                        JumpToStopTargetIndex();
                    MustPassIndex = -1;
                }
            }
            else
            {
                // The reel halts only once the last stop symbol has been pulled, the queue is
                // empty, and a view in row 0 has reached or passed its resting y. Then every view
                // snaps to its row.
                if (StopIndex != -1 && CurrentIndex == StopIndex && StopQueue.Count == 0)
                {
                    float topSymbolStopPosition = GetVisibleStopPosition(0);
                    SimpleSymbol centerSymbol = SymbolViews.FirstOrDefault(s => s.VisibleIndex == 0 && s.transform.localPosition.y <= topSymbolStopPosition);
                    if (centerSymbol != null)
                    {
                        VelocityY = 0;
                        NextVelocity = 0;
                        StopIndex = -1;
                        ResetSymbolPositions();
                        if (OnReelStopped != null)
                            OnReelStopped(this);
                        return;
                    }

                }
            }

        }

        // Runs only when no stop happened this frame, because the stop branch returns early.
        if (VelocityY != NextVelocity)
        {
            VelocityY = NextVelocity;
        }
    }


    /// <summary>
    /// Clears any super-symbol tile on the recycled view, then looks for an active super-symbol
    /// buff covering this reel column and the row about to be pulled. On a match, it consumes the
    /// next strip pull, puts the buff's symbol in the view with a component giving its column and
    /// row within the block, and returns true so Update skips its own GetNextSymbol.
    /// </summary>
    public bool OverrideSuperSymbol(SimpleSymbol symbolView)
    {
        symbolView.RemoveSymbolComponentsOfType<SuperSymbolComponent>();

        SuperSymbolVisualBuff buff = null;
        // This is the index that the next GetNextSymbol will move CurrentIndex to.
        var nextCurrentIndex = CurrentIndex - GetDirection();
        var symbolStartIndex = -1;

        if (StopIndex != -1 && MustPassIndex == -1)
        {
            // Lifts indices that wrapped past the end above StopIndex, so the range test works
            // across the wrap. For example, with 40 symbols, StopIndex 38 and a next index of 1,
            // the compared value is 41.
            var unwrappedNextCurrentIndex = nextCurrentIndex < StopIndex
                ? nextCurrentIndex + ReelSymbols.Count
                : nextCurrentIndex;

            buff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(delegate(Engine.Buff b)
            {
                if (!(b is SuperSymbolVisualBuff))
                    return false;

                var superSymbol = (b as SuperSymbolVisualBuff);
                var startIndex = StopIndex + BUFFER_SYMBOL_COUNT + superSymbol.Y;
                // Find stops at the first buff that matches, so this captured value belongs to the
                // buff that is returned.
                symbolStartIndex = startIndex;
                var endIndex = StopIndex + BUFFER_SYMBOL_COUNT + superSymbol.Y + superSymbol.Size;
                return !superSymbol.IsTeasedMiss 
                    && superSymbol.X <= ReelIndex 
                    && (superSymbol.X + superSymbol.Size) > ReelIndex
                    && startIndex <= unwrappedNextCurrentIndex 
                    && endIndex > unwrappedNextCurrentIndex;
            }) as SuperSymbolVisualBuff;
        }
        else if (StartIndex != -1)
        {
            buff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(delegate(Engine.Buff b)
            {
                if (!(b is SuperSymbolVisualBuff))
                    return false;

                var superSymbol = (b as SuperSymbolVisualBuff);
                // Steps back from StartIndex by Size, then by each tease offset plus Size in turn,
                // so every offset places a further tease window behind the last one.
                var targetIndex = StartIndex - superSymbol.Size;
                foreach (var offset in superSymbol.TeaseOffsets)
                {
                    targetIndex = WrapIndexSafely(targetIndex - (offset + superSymbol.Size));
                    var unwrappedNextCurrentIndex = nextCurrentIndex < targetIndex
                        ? nextCurrentIndex + ReelSymbols.Count
                        : nextCurrentIndex;
                    var startIndex = targetIndex + BUFFER_SYMBOL_COUNT;
                    symbolStartIndex = startIndex;
                    var endIndex = targetIndex + BUFFER_SYMBOL_COUNT + superSymbol.Size;
                    if (superSymbol.X <= ReelIndex && (superSymbol.X + superSymbol.Size) > ReelIndex &&
                        startIndex <= unwrappedNextCurrentIndex && endIndex > unwrappedNextCurrentIndex)
                    {
                        // Setting MustPassIndex inside the predicate is a side effect that delays
                        // any stop jump until this block has scrolled past.
                        MustPassIndex = WrapIndexSafely(startIndex);
                        return true;
                    }
                }

                return false;
            }) as SuperSymbolVisualBuff;
        }

        if (buff != null)
        {
            // The strip symbol is thrown away, but the call still moves CurrentIndex (or takes a
            // queued symbol), so the reel stays in step with the tiles it has shown.
            GetNextSymbol();
            var curIndex = CurrentIndex < symbolStartIndex
                ? CurrentIndex + ReelSymbols.Count
                : CurrentIndex;
            var superSymbol = new WeightedSymbol()
            {
                Symbol = buff.SuperSymbol
            };
            
            // The column offset is this reel's position inside the block. The row is how far
            // CurrentIndex has gone past the block start, unwrapped the same way as above.
            symbolView.AddSymbolComponent(
                new SuperSymbolComponent(buff, ReelIndex - buff.X, curIndex - symbolStartIndex)
            );
            
            symbolView.WeightedSymbol = superSymbol;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Each view sits at its resting row minus curveOffset symbol heights. When the last key's time
    /// is reached, the views snap back and the callback runs once and is then cleared.
    /// </summary>
    protected void UpdateCurve()
    {
        // Advances by the fixed timestep on every Update call rather than by the real frame time.
        ElapsedCurveTime += Time.fixedDeltaTime;
        if (ElapsedCurveTime >= CurveStopTime)
        {
            ResetSymbolPositions();
            FollowingCurve = null;
            if (OnCurveCompleteCallback != null)
            {
                OnCurveCompleteCallback();
                OnCurveCompleteCallback = null;
            }

            return;
        }

        float curveOffset = FollowingCurve.Evaluate(ElapsedCurveTime);


        foreach (SimpleSymbol symbolView in SymbolViews)
        {
            float yPos = GetVisibleStopPosition(symbolView.VisibleIndex);
            yPos -= SymbolHeight * curveOffset;
            var symbolPosition = symbolView.transform.localPosition;
            symbolPosition.y = yPos;
            symbolView.transform.localPosition = symbolPosition;
        }
    }

    protected void ResetSymbolPositions()
    {
        foreach (SimpleSymbol symbolView in SymbolViews)
        {
            var symbolPosition = symbolView.transform.localPosition;

            symbolPosition.y = GetVisibleStopPosition(symbolView.VisibleIndex);
            symbolView.transform.localPosition = symbolPosition;
        }
    }



    /// <summary>
    /// Takes queued stop symbols first, without moving CurrentIndex. Otherwise it steps
    /// CurrentIndex one against the direction and reads the row entering the strip: the top buffer
    /// row when moving down, or below the visible rows when moving up.
    /// </summary>
    protected WeightedSymbol GetNextSymbol()
    {
        if (StopQueue.Count > 0)
        {
            return StopQueue.Dequeue();
        }

        int dir = GetDirection();
        CurrentIndex = WrapIndexSafely(CurrentIndex - dir);
        WeightedSymbol weightedSymbol;
        if (dir > 0)
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex - BUFFER_SYMBOL_COUNT);
        }
        else if (dir < 0)
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex + VisibleSymbolHeight + BUFFER_SYMBOL_COUNT);
        }
        else
        {
            weightedSymbol = GetSymbolSafely(CurrentIndex);
        }

        // A "SuperStack" placeholder is replaced with the symbol from the last spin's
        // SuperStackDisplayMechanic. If there is no spin or no such mechanic, the first
        // mechanic-weight symbol is used. The change is written into the shared WeightedSymbol
        // from ReelSymbols.
        if (weightedSymbol.Symbol.Name == "SuperStack")
        {
            if (LastSpin == null)
            {
                weightedSymbol.Symbol = SlotConfig.MechanicWeights[0][0].Symbol;
            }
            else
            {
                var buff = LastSpin.Result.DisplayMechanics.Find(s => s is SuperStackDisplayMechanic) as SuperStackDisplayMechanic;
                if (buff == null)
                {
                    weightedSymbol.Symbol = SlotConfig.MechanicWeights[0][0].Symbol;
                }
                else
                {
                    weightedSymbol.Symbol = buff.Symbol;
                }
            }
        }

        return weightedSymbol;
    }





    /// <summary>
    /// Maps any index into [0, Count). For example, -3 with 40 symbols becomes 37, and 85 becomes
    /// 5. With an empty list, a negative index is returned unchanged and a non-negative one throws
    /// DivideByZeroException.
    /// </summary>
    protected int WrapIndexSafely(int index)
    {

        while (index < 0 && ReelSymbols.Count > 0)
        {
            index += ReelSymbols.Count;
        }
        if (index >= ReelSymbols.Count)
        {
            index %= ReelSymbols.Count;
        }

        return index;
    }

    protected WeightedSymbol GetSymbolSafely(int index)
    {
        return ReelSymbols[WrapIndexSafely(index)];
    }

    /// <summary>
    /// Builds one view for each visible and buffer row under SymbolHolder and links them into a
    /// circular Previous/Next chain. The views are not positioned or filled until SetPosition runs.
    /// </summary>
    protected void CreateSymbolStrip()
    {
        SymbolViews = new List<SimpleSymbol>();

        int extraSymbols = VisibleSymbolHeight + 2 * BUFFER_SYMBOL_COUNT;
        for (int i = 0; i < extraSymbols; i++)
        {
            SimpleSymbol symbol = (SimpleSymbol)Instantiate(SymbolViewPrefab);
            symbol.ArtSet = SymbolArtSet;
            symbol.transform.parent = SymbolHolder;
            symbol.transform.localScale = Vector3.one;


            symbol.SymbolWidth = SymbolWidth;
            symbol.SymbolHeight = SymbolHeight;
            SymbolViews.Add(symbol);

        }

        for (int i = 0; i < SymbolViews.Count; i++)
        {
            int prevI = i == 0 ? SymbolViews.Count - 1 : i - 1;
            int nextI = (i + 1) % SymbolViews.Count;
            SymbolViews[i].Previous = SymbolViews[prevI];
            SymbolViews[i].Next = SymbolViews[nextI];

        }
    }

    /// <summary>
    /// The curve must have at least one key, because its last key's time ends the curve. Update
    /// runs the curve only while VelocityY is zero.
    /// </summary>
    public void FollowCurve(AnimationCurve curve, Action onCurveComplete)
    {
        ElapsedCurveTime = 0;
        OnCurveCompleteCallback = onCurveComplete;
        CurveStopTime = curve[curve.length - 1].time;
        FollowingCurve = curve;
    }

    /// <summary>
    /// This is the center y of a row, measured down from the top of the Box. For a height of 300
    /// and rows of 100, row 0 is at 100, row -1 at 200 and row 3 at -200.
    /// </summary>
    public float GetVisibleStopPosition(int index)
    {
        return ReelHeight / 2 - index * SymbolHeight - HalfSymbolHeight;
    }

    public SimpleSymbol GetSymbolAtIndex(int visibleIndex)
    {
        return SymbolViews.FirstOrDefault(s => s.VisibleIndex == visibleIndex);
    }

    public virtual void SetSymbolAtIndex(int visibleIndex, Symbol symbol)
    {
        for(int i = 0; i < SymbolViews.Count; i++)
        {
            if (SymbolViews[i].VisibleIndex == visibleIndex)
            {
                SymbolViews[i].WeightedSymbol = new WeightedSymbol() { Symbol = symbol };
                return;
            }
        }
    }

    /// <summary>
    /// This is the inverse of GetVisibleStopPosition over the extended strip. With the numbers
    /// above, y 100 gives (250-100)/100 = 1, minus 1 = row 0, and y -200 gives 4-1 = row 3. The int
    /// cast truncates toward zero.
    /// </summary>
    public int GetVisibleIndexFromPosition(float position)
    {
        int offset = (int)((ExtendedReelHeight / 2f - position) / SymbolHeight) - BUFFER_SYMBOL_COUNT;
        return offset;
    }

    protected int GetDirection()
    {
        if (VelocityY == 0)
            return 0;
        return (VelocityY > 0 ? 1 : -1);
    }

    /// <summary>
    /// Moves one view by direction rows (positive is up) and plays the slide animation only on the
    /// chosen row. Either instantly or through a ShiftingY tween copied into the position on each
    /// update, it ends in ReelShiftComplete.
    /// </summary>
    public virtual void ShiftSymbol(SimpleSymbol symbolView, int direction, GameObject shiftAnimation, int animatingSymbolIndex, float shiftSymbolSpeed, bool instant = false, Action shiftCompletedCallback = null)
    {
        float midPoint = symbolView.transform.localPosition.y;

        symbolView.ShiftingY = midPoint;
        float targetPosition = midPoint + direction * SymbolHeight;
		
        GameObject shiftAnimationInstance = null;
        if (shiftAnimation != null && symbolView.VisibleIndex == animatingSymbolIndex)
        {
            shiftAnimationInstance = Instantiate(shiftAnimation) as GameObject;
            shiftAnimationInstance.transform.parent = symbolView.transform;
            shiftAnimationInstance.transform.localPosition = Vector3.zero;
            shiftAnimationInstance.transform.localRotation = Quaternion.identity;
        }

        if (instant)
        {
            symbolView.transform.localPosition = new Vector3(symbolView.transform.localPosition.x, targetPosition, symbolView.transform.localPosition.z);
            ReelShiftComplete(symbolView, direction, shiftAnimationInstance, shiftCompletedCallback);
        }
        else
        {
            HOTween.To(symbolView, shiftSymbolSpeed, new TweenParms()
                .Prop("ShiftingY", targetPosition)
                .Ease(EaseType.EaseInOutBack)
                .OnUpdate(delegate
                {
                    symbolView.transform.localPosition = new Vector3(symbolView.transform.localPosition.x, symbolView.ShiftingY, symbolView.transform.localPosition.z);
                })
                .OnComplete(delegate
                {
                    ReelShiftComplete(symbolView, direction, shiftAnimationInstance, shiftCompletedCallback);
                })
                );
        }
    }

	
    /// <summary>
    /// Updates the view's row after the move, wrapping it to the other end of the strip when it
    /// leaves the buffer rows and refilling it relative to CurrentIndex, which a shift never
    /// changes.
    /// </summary>
    public void ReelShiftComplete(SimpleSymbol symbolView, int direction, GameObject shiftAnimationInstance, Action shiftCompletedCallback)
    {
        var symbolPosition = symbolView.transform.localPosition;
        int visibleIndex = symbolView.VisibleIndex - direction;
        if (visibleIndex >= VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)
        {
            //Translate symbol to top of strip and get next weighted symbol
            symbolPosition.y += SymbolViews.Count * SymbolHeight;
            visibleIndex = visibleIndex - SymbolViews.Count;
            symbolView.WeightedSymbol = GetSymbolSafely(CurrentIndex + visibleIndex);
        }
        else if (visibleIndex < -BUFFER_SYMBOL_COUNT)
        {
            //Translate symbol to bottom of strip and get next weighted symbol
            symbolPosition.y -= SymbolViews.Count * SymbolHeight;
            visibleIndex = visibleIndex + SymbolViews.Count;
            symbolView.WeightedSymbol = GetSymbolSafely(CurrentIndex + visibleIndex);
        }

        symbolView.transform.localPosition = symbolPosition;
        symbolView.VisibleIndex = visibleIndex;

        if (shiftAnimationInstance != null)
            Destroy(shiftAnimationInstance);

        if (shiftCompletedCallback != null)
            shiftCompletedCallback();
    }

    /// <summary>
    /// Shifts every view |i| rows at once, in the sign's direction, and reports the completion to
    /// the machine view after the last row. With i = 0, nothing is reported.
    /// </summary>
    public void ShiftImmediate(int i, int reelIndex, SimpleMachineView view)
    {
        int dir = 1;
        if (i < 0) dir = -1;
        var count = Math.Abs(i);
        GameObject animation = null;
        if (view is DeluxeMachine)
        {
            animation = (view as DeluxeMachine).SymbolSlidingInstance;
        }
        for (int x = 0; x < count; x++)
        {
            // For 3 visible rows, this gives row 2 when the direction is 1 and row 0 when it is
            // -1.
            int animatingSymbolIndex = (int)Math.Ceiling(view.Machine.Config.VisibleSymbolsPerReel / 2.0f) + dir - 1;
            
            foreach (SimpleSymbol symbolView in SymbolViews)
            {
                ShiftSymbol(symbolView, dir, animation, animatingSymbolIndex, 0, true);
            }


            if (x == count - 1)
            {
                view.OnShiftComplete(reelIndex, i);
            }
        }
    }

    /// <summary>
    /// Queues |i| steps in a HOTween Sequence. Each step tweens all views one row, then waits, and
    /// the final step also notifies the machine view. shiftCompletedCallback fires only after every
    /// queued view tween has finished.
    /// </summary>
    public void Shift(int i, int reelIndex, SimpleMachineView view, float shiftStepDelay = 0.2f, float shiftSpeed = 0.1f, Action shiftCompletedCallback = null)
    {
        var uxConfig = PlatformConstants.GetConfig<UXConfig>();
        
        int dir = 1;
        if (i < 0) dir = -1;
        var count = Math.Abs(i);
        GameObject shiftAnimation = null;
        if (view is DeluxeMachine)
        {
            shiftAnimation = (view as DeluxeMachine).SymbolSlidingInstance;
        }
        var seq = new Sequence();
        int totalShiftsRemaining = 0;
        for (int x = 0; x < count; x++)
        {
            // Fills up to steps × views before any callback runs, because the callbacks share this
            // variable. For example, 2 steps and 5 views give 10 completions.
            totalShiftsRemaining = totalShiftsRemaining + SymbolViews.Count;
            seq.AppendCallback(delegate
            {
                int animatingSymbolIndex = (int)Math.Ceiling(view.Machine.Config.VisibleSymbolsPerReel / 2.0f) + dir - 1;
                
                foreach (SimpleSymbol symbolView in SymbolViews)
                {
                    ShiftSymbol(symbolView, dir, shiftAnimation, animatingSymbolIndex, shiftSpeed, false, () =>
                    {
                        if ((--totalShiftsRemaining <= 0) && shiftCompletedCallback != null)
                        {
                            shiftCompletedCallback();
                        }
                    });
                }
            });

            seq.AppendInterval(shiftStepDelay);

            if (x == count - 1)
            {
                seq.AppendCallback(()=>
                {
                    view.OnShiftComplete(reelIndex, i);
                });
            }

            seq.AppendInterval(shiftStepDelay);
        }
        seq.Play();
    }

    /// <summary>
    /// Returns true if any reel entry with this symbol name spans more than one piece.
    /// </summary>
    public bool IsSymbolMultiPieces(string name)
    {
        foreach (WeightedSymbol symbol in this.ReelSymbols)
        {
            if (symbol.TotalPieces > 1 && symbol.Symbol.Name == name)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect the reel itself.
    /// </summary>
    public List<SimpleSymbol> GetSymbolViews()
    {
        return SymbolViews;
    }

    /// <summary>
    /// Bounces the whole reel three times, up 2×delta, back, down 2×delta and back, with each leg
    /// lasting `time`. That makes 12×time in all, relative to the y at the moment of the call.
    /// </summary>
    public void ShakeReel(float time, float speed, int direction = 1)
    {
		float delta = 0f;
        delta = direction * speed;

        var seq = new Sequence();
        float yOffset = transform.localPosition.y;

		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset + delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
        seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset - delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset + delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
        seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset - delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset + delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
        seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset - delta*2, transform.localPosition.z)).Ease(EaseType.Linear)));
		seq.Append(HOTween.To(transform, time, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x, yOffset, transform.localPosition.z)).Ease(EaseType.Linear)));
		
        seq.Play();
    }

    public void SetAllVisibleSymbolsActive(bool visible)
    {
        foreach (SimpleSymbol symbolView in SymbolViews)
        {
            symbolView.SetSymbolActive(visible);
        }
    }

    /// <summary>
    /// The index must match some view's VisibleIndex; otherwise GetSymbolAtIndex returns null and
    /// the call throws.
    /// </summary>
    public void SetVisibleSymbolActive(bool visible, int index)
    {
        SimpleSymbol symbolView = GetSymbolAtIndex(index);
        symbolView.SetSymbolActive(visible);
    }
}
