/*
 * Runs the payline win presentation for the last spin as a background, skippable operation.
 * Process either shows every win at once for WaitSeconds, or loops until done: first an "all wins"
 * step with a win-size message, then one win at a time with its payout text. ShowWin and
 * BuildGlobalAnimations both start from CreateWinMaskAndFadeNonWinningSymbols, which fades the
 * reels and picks the winning cells. They then hide those symbols and spawn animated prefabs in
 * their place, tracking each change in an AnimatedEffect. ClearAnimatingLines undoes the per-step
 * effects, and OnSkippedOrCompleted also undoes the effects built once before the loop.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using Object = UnityEngine.Object;

public class ShowPaylinesOperation : MachineViewOperation
{
    /// <summary>
    /// A cycleIndex of -1 stands for the step that shows all wins together; 0 and above pick one
    /// win by index.
    /// </summary>
    public ShowPaylinesOperation(SimpleMachineView view, List<Payline> paylines)
        : base(view)
    {
        RunInBackground = true;
        Skippable = true;
        SkipBlock = true;
        AllPaylines = paylines;
        AnimatingLines = new List<AnimatedEffect>();
        GlobalAnimations = new List<AnimatedEffect>();
        CycleWildsAndScatterWins = view.CycleWildsAndScatterWins;
        cycleIndex = -1;

        if (View.LastSpinResult.Spin != null)
        {
            double creditsAwarded = View.LastSpinResult.Spin.GetCreditsAwarded();
            double betAmount = View.LastSpinResult.Spin.BetAmount;
            // WinRatio stays 0 when there is no spin or the bet is zero, which later suppresses
            // the win-size message.
            if (betAmount > 0)
            {
                // For example, 50 credits awarded on a bet of 10 gives a ratio of 5, which is
                // matched against the WinMessages ranges.
                WinRatio = creditsAwarded / betAmount;
            }
        }

        UI = Object.FindObjectOfType<UILogic>();
    }

    public List<Payline> AllPaylines { get; set; }
    /// <summary>
    /// Selects between the one-shot display (false) and the repeating per-line loop (true).
    /// </summary>
    public bool CycleLines { get; set; }
    public float CycleTimeSeconds { get; set; }
    private bool CycleWildsAndScatterWins { get; set; }
    public float WaitSeconds { get; set; }
    private int cycleIndex { get; set; }
    private List<AnimatedEffect> AnimatingLines { get; set; }
    /// <summary>
    /// Scatter and wild animations that stay up for the whole operation; they are reset only in
    /// OnSkippedOrCompleted, not on each cycle step.
    /// </summary>
    private List<AnimatedEffect> GlobalAnimations { get; set; }
    private double WinRatio { get; set; }
    private UILogic UI { get; set; }

    protected override IEnumerator Process()
    {
        List<Winning> winnings = View.LastSpinResult.Spin.Result.Winnings;
        // With no winnings there is nothing to animate, so the operation ends immediately.
        if (winnings.Count == 0)
        {
            yield break;
        }

        if (View.Paylines == null)
        {
            Debug.LogError("No Paylines defined in machine view");
            yield break;
        }

        if (Config == null)
        {
            yield break;
        }

        // One-shot mode shows all wins, holds them for WaitSeconds and ends; cleanup happens in
        // OnSkippedOrCompleted.
        if (!CycleLines)
        {
            // Show every win at once
            View.Paylines.HideAllLines();
            foreach (Winning win in winnings)
            {
                AnimatingLines.Add(ShowWin(win, cycleIndex));
            }

            yield return new WaitForSeconds(WaitSeconds);
        }
        else
        {
            if (!CycleWildsAndScatterWins)
            {
                // When wilds and scatters are not part of the cycle, they are animated once here
                // so they persist while individual lines come and go.
                BuildGlobalAnimations(winnings);
            }

            User user = UserManager.Instance.User;

            // Loops until the base operation marks it done, such as when it is skipped.
            while (!IsDone)
            {
                // Each step first removes the lines and spawned objects of the previous step, so
                // only the current step's effects are visible.
                View.Paylines.HideAllLines();
                ClearAnimatingLines();

                if (Config == null)
                {
                    yield break;
                }

                if (View.LineCycleAudio != null)
                {
                    SlotsAudioManager.Instance.Play(View.LineCycleAudio, 1f, 0f, -1f);
                }

                // With 3 wins the steps go -1 (all), 0, 1, 2, then back to -1.
                if (cycleIndex == -1)
                {
                    // Show all wins together along with a message matching the win size
                    foreach (Winning win in winnings)
                    {
                        AnimatingLines.Add(ShowWin(win, cycleIndex));
                    }

                    if (View.Machine.Config != null && View.Machine.Config.WinMessages != null && WinRatio > 0)
                    {
                        foreach (WinMessageConfig winMessage in View.Machine.Config.WinMessages)
                        {
                            // Ranges include their minimum and exclude their maximum. The first
                            // matching config is used, and the loop stops even if that config has
                            // no messages.
                            if (WinRatio >= winMessage.Minimum && WinRatio < winMessage.Maximum)
                            {
                                if (winMessage.Messages != null && winMessage.Messages.Count > 0)
                                {
                                    // Random.Range with integers excludes the upper bound, so this
                                    // picks any message index with equal chance.
                                    string message = winMessage.Messages[UnityEngine.Random.Range(0, winMessage.Messages.Count)];
                                    View.UpdatePaylineText(message);
                                }
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Show a single win and its payout
                    Winning win = winnings[cycleIndex % winnings.Count];
                    // Null entries in the winnings list are skipped, leaving that step blank for
                    // its duration.
                    if (win != null)
                    {
                        AnimatedEffect animEffect = ShowWin(win, cycleIndex);
                        AnimatingLines.Add(animEffect);

                        // Converts the payout into the amount won, using the user's current bet,
                        // the win's multiplier and the spin options.
                        Resource scaledPayout = win.Payout.GetScaledPayout(user.BetAmount, user, win.Multiplier, View.LastSpinResult.Spin.SpinOptions);
                        // LineIndex is zero-based in AllPaylines, so 1 is added for display.
                        View.UpdatePaylineText(string.Format("Line {0} Pays {1} {2}",
                            animEffect.LineIndex + 1,
                            Util.CreditFormat(scaledPayout.Count, false, false, Util.DecimalFormat.NoDecimals),
                            scaledPayout.Name));
                    }
                }

                yield return new WaitForSeconds(CycleTimeSeconds);

                // After the last single win the index wraps back to -1, so the combined view
                // repeats.
                cycleIndex++;
                if (cycleIndex >= winnings.Count)
                {
                    cycleIndex = -1;
                }
            }
        }
    }

    /// <summary>
    /// Restores symbols, destroys spawned prefabs and clears the text, whether the operation was
    /// skipped or finished.
    /// </summary>
    protected override void OnSkippedOrCompleted()
    {
        ClearAnimatingLines();
        View.UpdatePaylineText(string.Empty);

        foreach (AnimatedEffect globalAnimation in GlobalAnimations)
        {
            globalAnimation.Reset();
        }
    }

    /// <summary>
    /// Fades the reels, highlights the winning cells, shows the payline if the win is on a known
    /// line, and swaps each winning symbol for an animated prefab. The returned effect records what
    /// must be undone.
    /// </summary>
    private AnimatedEffect ShowWin(Winning win, int cycleIndex)
    {
        MachineMask winMask = CreateWinMaskAndFadeNonWinningSymbols(win);

        AnimatedEffect animation = new AnimatedEffect();
        AnimatingLines.Add(animation);

        WinningLine winningLine = win as WinningLine;
        if (winningLine != null)
        {
            int lineIndex = AllPaylines.IndexOf(winningLine.Payline);
            // A payline not found in AllPaylines gives -1, so no line is drawn and LineIndex keeps
            // its default.
            if (lineIndex >= 0)
            {
                animation.LineIndex = lineIndex;
                View.Paylines.ShowLine(lineIndex);
            }
        }

        View.MaskSymbols(winMask, symbol =>
        {
            // Inactive symbol objects are left alone and not recorded, so Reset never re-enables
            // them.
            if (!symbol.gameObject.activeSelf)
            {
                return;
            }

            animation.SymbolsModified.Add(symbol);

            // Symbols whose name contains "Super" stay visible when the config defines super
            // symbols; all others are hidden behind the animation.
            if (Config.SuperSymbols == null || !symbol.Symbol.Name.Contains("Super"))
            {
                symbol.SetSymbolActive(false);
            }

            GameObject animatedSymbol = CreateAnimatedSymbol(symbol.Symbol, symbol.transform.parent);
            if (animatedSymbol == null)
            {
                return;
            }

            // Shifts the prefab vertically to the symbol's sub-piece, so a piece of a tall symbol
            // lines up with where it sits on the reel.
            float offset = symbol.CalculateSymbolOffset(symbol.WeightedSymbol.TotalPieces, symbol.WeightedSymbol.SubPiecePosition);
            Vector3 position = symbol.transform.localPosition;
            position.y += offset;
            animatedSymbol.transform.localPosition = position;
            animation.SpawnedObjects.Add(animatedSymbol);

            // The tall-symbol effect handling below only runs when the view enables it, the prefab
            // has a SpawnVFXScript with effects, and the symbol spans more than one piece.
            if (!View.CycleTallSymbolMultiWinEffect)
            {
                return;
            }

            SpawnVFXScript spawnVfx = animatedSymbol.GetComponentInChildren<SpawnVFXScript>();
            if (spawnVfx == null)
            {
                return;
            }

            spawnVfx.InitEffects(false);
            if (spawnVfx.Effects.Count == 0 || symbol.WeightedSymbol.TotalPieces <= 1)
            {
                return;
            }

            Transform firstEffect = spawnVfx.Effects[0].transform;
            float baseY = firstEffect.localPosition.y;

            // In the combined step, a 3-piece symbol gets its existing effect moved to piece 1 and
            // new effects spawned for pieces 2 and 3, each offset from the first effect's original
            // height.
            if (cycleIndex == -1)
            {
                // Place an effect on every piece of a tall symbol
                for (int piece = 0; piece < symbol.WeightedSymbol.TotalPieces; piece++)
                {
                    offset = symbol.CalculateSymbolOffset(symbol.WeightedSymbol.TotalPieces, piece + 1);
                    Vector3 effectPosition = new Vector3(firstEffect.localPosition.x, baseY - offset, firstEffect.localPosition.z);
                    if (piece == 0)
                    {
                        firstEffect.localPosition = effectPosition;
                    }
                    else
                    {
                        spawnVfx.SpawnEffectAt(effectPosition);
                    }
                }
            }
            else
            {
                // In single-win steps only the first effect is repositioned, relative to the
                // symbol's own sub-piece offset.
                offset = symbol.CalculateSymbolOffset(symbol.WeightedSymbol.TotalPieces, symbol.WeightedSymbol.SubPiecePosition);
                position = symbol.transform.localPosition;
                position.y += offset;
                firstEffect.localPosition = new Vector3(firstEffect.localPosition.x, baseY + position.y - offset, firstEffect.localPosition.z);
            }
        });

        return animation;
    }

    /// <summary>
    /// Builds the persistent animations: whole scatter wins through ShowWin, and only the wild
    /// symbols of line wins.
    /// </summary>
    private void BuildGlobalAnimations(List<Winning> winnings)
    {
        foreach (Winning win in winnings)
        {
            if (win is WinningScatter)
            {
                AnimatedEffect scatterAnimation = ShowWin(win, cycleIndex);
                // ShowWin records its effect in AnimatingLines. Moving it here keeps
                // ClearAnimatingLines from tearing it down on every cycle step.
                AnimatingLines.Remove(scatterAnimation);
                GlobalAnimations.Add(scatterAnimation);
            }
            else if (win is WinningLine)
            {
                MachineMask winMask = CreateWinMaskAndFadeNonWinningSymbols(win);
                AnimatedEffect wildAnimation = new AnimatedEffect();

                View.MaskSymbols(winMask, symbol =>
                {
                    if (!symbol.gameObject.activeSelf)
                    {
                        return;
                    }

                    // Of a line win, only symbols typed "Wild" are swapped for animations.
                    if (symbol.Symbol.Type != "Wild")
                    {
                        return;
                    }

                    wildAnimation.SymbolsModified.Add(symbol);
                    symbol.SetSymbolActive(false);

                    GameObject animatedSymbol = CreateAnimatedSymbol(symbol.Symbol, symbol.transform.parent);
                    if (animatedSymbol != null)
                    {
                        float offset = symbol.CalculateSymbolOffset(symbol.WeightedSymbol.TotalPieces, symbol.WeightedSymbol.SubPiecePosition);
                        Vector3 position = symbol.transform.localPosition;
                        position.y += offset;
                        animatedSymbol.transform.localPosition = position;
                        wildAnimation.SpawnedObjects.Add(animatedSymbol);
                    }
                });

                GlobalAnimations.Add(wildAnimation);
            }
        }
    }

    /// <summary>
    /// Fades every symbol, then builds a reel-by-row mask of the winning cells and tints those
    /// symbols back to white.
    /// </summary>
    private MachineMask CreateWinMaskAndFadeNonWinningSymbols(Winning win)
    {
        View.FadeAllSymbols();

        MachineMask mask = new MachineMask();
        // The mask starts all false, with ReelCount reels of VisibleSymbolsPerReel rows each.
        for (int reel = 0; reel < Config.ReelCount; reel++)
        {
            ReelMask reelMask = new ReelMask();
            mask.Add(reelMask);
            for (int row = 0; row < Config.VisibleSymbolsPerReel; row++)
            {
                reelMask.Add(false);
            }
        }

        List<SimpleSymbol> winningSymbols = new List<SimpleSymbol>();

        WinningLine winningLine = win as WinningLine;
        WinningScatter winningScatter = win as WinningScatter;
        if (winningLine != null)
        {
            Payout payout = winningLine.Payout;
            Payline payline = winningLine.Payline;
            List<SymbolWithPosition> lineSymbols = winningLine.Symbols;

            // For unordered payouts, a payline cell counts only if its symbol name matches a
            // winning symbol recorded on that same reel.
            if (payout is UnorderedLinePayout)
            {
                for (int reel = 0; reel < Config.ReelCount; reel++)
                {
                    for (int row = 0; row < payline.Mask[reel].Count; row++)
                    {
                        if (!payline.Mask[reel][row])
                        {
                            continue;
                        }

                        SimpleSymbol symbol = View.Reels[reel].GetSymbolAtIndex(row);
                        foreach (SymbolWithPosition lineSymbol in lineSymbols)
                        {
                            if (lineSymbol.Symbol.Name == symbol.Symbol.Name && lineSymbol.x == reel)
                            {
                                mask[reel][row] = true;
                                winningSymbols.Add(symbol);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Ordered payouts light the payline on the first payout.Count reels; for example,
                // a 3-symbol payout lights the line on reels 0 to 2.
                for (int reel = 0; reel < payout.Count; reel++)
                {
                    for (int row = 0; row < payline.Mask[reel].Count; row++)
                    {
                        SimpleSymbol symbol = View.Reels[reel].GetSymbolAtIndex(row);
                        if (payline.Mask[reel][row])
                        {
                            winningSymbols.Add(symbol);
                        }
                        mask[reel][row] = payline.Mask[reel][row];
                    }
                }
            }
        }
        else if (winningScatter != null)
        {
            // Scatter wins mark exactly the recorded reel (x) and row (y) positions.
            foreach (SymbolWithPosition scatterSymbol in winningScatter.Symbols)
            {
                mask[scatterSymbol.x][scatterSymbol.y] = true;
                SimpleSymbol symbol = View.Reels[scatterSymbol.x].GetSymbolAtIndex(scatterSymbol.y);
                winningSymbols.Add(symbol);
            }
        }

        // Brings the winning symbols back to full colour over TintTweenTime while the rest stay
        // faded.
        foreach (SimpleSymbol symbol in winningSymbols)
        {
            View.TintOverTime(symbol, new Color(1f, 1f, 1f), View.TintTweenTime);
        }

        return mask;
    }

    /// <summary>
    /// Returns null when no animation should be shown, either because the symbol is stuck by an
    /// active sticky buff or because the prefab cannot be loaded.
    /// </summary>
    private GameObject CreateAnimatedSymbol(Symbol symbol, Transform parent)
    {
        // Stuck symbols are not animated
        foreach (Buff buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
        {
            StickySymbolBuff stickyBuff = buff as StickySymbolBuff;
            // Super stack and super replace buffs derive from the sticky type but do not block
            // animation here.
            if (stickyBuff != null && !(buff is SuperStackSymbolBuff) && !(buff is SuperSymbolReplaceBuff) &&
                stickyBuff.StuckSymbol.Name == symbol.Name)
            {
                return null;
            }
        }

        // For example, an art asset "symbol_cherry" loads
        // "<MachineName>Animations/VFX_Win_cherry".
        string assetName = View.Root.MachineName + "Animations/VFX_Win_" + symbol.ArtAsset.Replace("symbol_", string.Empty);
        GameObject prefab = View.LoadAsset<GameObject>(assetName);
        if (prefab == null)
        {
            Debug.LogError("Failed to find animated symbol: " + assetName);
            return null;
        }

        return Util.InstantiateOnParent(prefab, parent);
    }

    /// <summary>
    /// Undoes every per-step effect and empties the list so the next step starts clean.
    /// </summary>
    private void ClearAnimatingLines()
    {
        foreach (AnimatedEffect animatingLine in AnimatingLines)
        {
            animatingLine.Reset();
        }
        AnimatingLines.Clear();
    }

    /// <summary>
    /// Records the symbols hidden and the objects spawned for one win, so Reset can undo exactly
    /// those changes.
    /// </summary>
    private class AnimatedEffect
    {
        public List<SimpleSymbol> SymbolsModified = new List<SimpleSymbol>();
        public List<GameObject> SpawnedObjects = new List<GameObject>();

        public int LineIndex { get; set; }

        /// <summary>
        /// Re-enables surviving symbols and destroys surviving spawned objects, skipping destroyed
        /// ones. It then clears both lists so a second Reset does nothing.
        /// </summary>
        public void Reset()
        {
            foreach (SimpleSymbol symbol in SymbolsModified)
            {
                if (symbol != null && symbol.gameObject != null)
                {
                    symbol.SetSymbolActive(true);
                }
            }

            foreach (GameObject spawned in SpawnedObjects)
            {
                if (spawned != null)
                {
                    Object.Destroy(spawned);
                }
            }

            SymbolsModified.Clear();
            SpawnedObjects.Clear();
        }
    }
}
