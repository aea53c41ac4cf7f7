using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

// The results and trick-tutorial screens of the InGameUI scene, after a Time Attack game started from the menu.
public class ResultsTests
{
    static void Press(HUD_BUTTON button) => GameHud.instance.ButtonPressed((int)button);
    static string Comment(ResultsScreen rs) => rs.speech_bubble.GetComponentInChildren<Text>().text;
    static bool Shown(GameObject parent, int child) => parent.transform.GetChild(child).gameObject.activeSelf;

    // Plays a Time Attack game from the menu (the player ranks up first) until its time is up with the given score,
    // up to the results; a Sudden Death game ends at its first dropped ball.
    static ResultsScreen Results(int score, int ranks = 0, GameMode mode = GameMode.PHASE_TIMER_MODE)
    {
        MainMenu menu = Boot();
        Profile.activeProfile.TutorialCompleted = true;
        Profile.activeProfile.SuddenDeathUnlocked = mode == GameMode.PHASE_SUDDEN_DEATH_MODE;
        for (int rank = 0; rank < ranks; rank++)
            Profile.activeProfile.IncreaseXp(20500);
        menu.OnSelect();
        menu.OnModeSelected((int)mode);
        menu.OnPlay();
        GameModeBase game = null;
        Until(() => (game = Engine.FindLive<GameModeBase>().FirstOrDefault()) != null && game.curr_phase == GAME_PHASE.PHASE_GAME, 10);
        Engine.Step(0.02f);
        game.score = score;
        if (mode == GameMode.PHASE_TIMER_MODE) GameHud.instance.SetTimer(0.02f);
        ResultsScreen rs = GameHud.instance.results_screen;
        Until(() => rs.results_root.activeSelf, 15);
        return rs;
    }

    [Fact]
    public void TheResultsRunFromTheScoreThroughBonusesCrownsAndARankUp()
    {
        ResultsScreen rs = Results(400, 1);
        Assert.Equal("400", rs.score_total.text);
        Assert.Equal(Tr("RESULTS_HOWYOUDID"), Comment(rs));
        Until(() => rs.results_bonuses.activeSelf, 3);
        Assert.Equal("Rank Bonus", rs.rank_bonus_label.text);
        Until(() => rs.results_crowns.activeSelf, 4);
        Assert.Equal(Vector3.one, rs.rank_bonus_label.transform.localScale);
        Assert.True(Shown(rs.king_image, (int)KING_STATE.KING_STATE_OKAY));
        Assert.Contains(Comment(rs), new[] { 1, 2, 3 }.Select(i => Tr("RESULT_OK_501-750_COMMENT" + i)));
        int earned = int.Parse(rs.crowns_value.text);

        Until(() => rs.rankings_continue.activeSelf, 10);
        Assert.Equal("3: Starter", rs.rankings_title.text);
        Assert.Equal(50 + earned + 30, Profile.activeProfile.CrownsCurrency);
        Assert.Equal("" + Profile.activeProfile.CrownsCurrency, rs.crowns_total.text);
        Assert.Empty(Engine.Errors);
    }

    // Sudden Death scores are scaled for the comments as for the king: 12 points is "OK".
    [Fact]
    public void SuddenDeathCommentsAgreeWithTheKing()
    {
        ResultsScreen rs = Results(12, 0, GameMode.PHASE_SUDDEN_DEATH_MODE);
        Until(() => rs.results_crowns.activeSelf, 8);
        Assert.True(Shown(rs.king_image, (int)KING_STATE.KING_STATE_OKAY));
        Assert.Contains(Comment(rs), new[] { 1, 2, 3 }.Select(i => Tr("RESULT_OK_501-750_COMMENT" + i)));
    }

    // The rank bonus grows with the rank up to 3 at King, the top of the ladder: a bonus of 100 shows 300.
    [Fact]
    public void AKingsRankBonusIsThree()
    {
        ResultsScreen rs = Results(400, (int)Rank.KING);
        Assert.Equal(Rank.KING, Profile.activeProfile.GetRank());
        Until(() => rs.results_crowns.activeSelf, 8);
        Text[] bonus = rs.results_bonuses.GetComponentsInChildren<Text>().SkipWhile(t => t.text != "Multiple of 10").Take(2).ToArray();
        Assert.Equal("300", bonus[1].text);
    }

    [Fact]
    public void BecomingKingShowsTheVictoryPopupBeforeTheHints()
    {
        ResultsScreen rs = Results(2000, (int)Rank.KING - 1);
        Until(() => rs.victory_popup.activeSelf, 25);
        Assert.Equal(Rank.KING, Profile.activeProfile.GetRank());
        Assert.False(rs.rankings_continue.activeSelf);
        Press(HUD_BUTTON.HUD_RESULTS_VICTORY_CLOSE);
        Assert.False(rs.victory_popup.activeSelf);
        Assert.True(rs.buttons.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TappedThroughTheResultsANewTrickOpensItsTutorialThenItsHintAndQuitGoesBackToTheMenu()
    {
        ResultsScreen rs = Results(300);
        Until(() => rs.results_bonuses.activeSelf, 3);
        for (int i = 0; i < 3; i++)
        {
            Run(0.4f);
            Press(HUD_BUTTON.HUD_RESULTS_TAP);
        }
        Assert.True(rs.rankings_continue.activeSelf);
        Assert.Equal(Tr("RESULTS_NEW_TRICK"), Comment(rs));
        Assert.Equal(50 + int.Parse(rs.crowns_value.text) + 20, Profile.activeProfile.CrownsCurrency);

        Press(HUD_BUTTON.HUD_RESULTS_CONTINUE);
        TutorialScreen tutorial = GameHud.instance.tutorial_screen;
        Until(() => tutorial.tap_to_continue.activeSelf, 2);
        Assert.True(Profile.activeProfile.GetTutorialUnlocked(Gesture.REBOUND));
        Assert.True(tutorial.root.activeSelf && tutorial.tips_root.activeSelf);
        Assert.True(Shown(tutorial.tips_root, (int)Gesture.REBOUND + 1));
        Assert.False(rs.results.activeSelf);
        Press(HUD_BUTTON.HUD_TUTORIAL_CONTINUE);
        Assert.False(tutorial.tips_root.activeSelf);

        Press(HUD_BUTTON.HUD_TUTORIAL_SKIP);
        Until(() => rs.buttons.activeSelf, 3);
        Assert.False(tutorial.root.activeSelf);
        Assert.True(Shown(rs.hints, (int)HINT_SCREEN.HS_TRICK_LEARNED));
        Assert.True(rs.replay_btn.activeSelf);

        Press(HUD_BUTTON.HUD_BUTTON_QUIT);
        Run(0.2f);
        Assert.Null(GameObject.Find("InGameUI"));
        Assert.True(MainMenu.Instance.timeAttackTransition.targetObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WithoutARankUpTheHintsCycleAndReplayStartsANewGame()
    {
        ResultsScreen rs = Results(0);
        Until(() => rs.rankings_continue.activeSelf, 20);
        Assert.Contains(Comment(rs), new[] { 1, 2, 3, 4, 5 }.Select(i => Tr("RESULTS_NORANKUP" + i)));
        Press(HUD_BUTTON.HUD_RESULTS_CONTINUE);
        Assert.True(rs.buttons.activeSelf);
        Func<Text> hint = () => rs.hints.GetComponentsInChildren<Text>().Single();
        Text first = hint();
        Press(HUD_BUTTON.HUD_RESULTS_FORWARD);
        Assert.NotEqual(first, hint());
        Press(HUD_BUTTON.HUD_RESULTS_BACK);
        Assert.Equal(first, hint());
        Assert.False(Shown(rs.hints, (int)HINT_SCREEN.HS_TRICK_LEARNED));

        GameModeBase game = Engine.FindLive<GameModeBase>().Single();
        Press(HUD_BUTTON.HUD_RESULTS_REPLAY);
        Assert.Equal("TXT_LOADING", rs.tap_to_continue.text);
        Run(0.2f);
        GameModeBase replay = Engine.FindLive<GameModeBase>().Single();
        Assert.NotEqual(game, replay);
        Assert.Equal(GameMode.PHASE_TIMER_MODE, replay.GetMode());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APractisedTrickShowsItsTipThenTheTrickCompleteOverlayWithReplayAndQuit()
    {
        MainMenu menu = Boot();
        Profile.activeProfile.SetTutorialUnlocked(Gesture.TOMAHAWK, true);
        menu.OnSelect();
        menu.OnModeSelected((int)GameMode.PHASE_TRICK_TUTORIAL);
        menu.trickBibleTransition.GetComponentsInChildren<TrickBibleTrickUI>().Single(t => t.text.text == "TOMAHAWK").button.onClick.Invoke();
        Until(() => GameHud.instance != null && GameHud.instance.tutorial_screen.tap_to_continue.activeSelf, 10);
        TutorialScreen tutorial = GameHud.instance.tutorial_screen;
        Assert.True(Shown(tutorial.tips_root, (int)Gesture.TOMAHAWK + 1));
        Assert.False(tutorial.overlay.activeSelf);

        for (int attempt = 0; attempt < 2; attempt++)
        {
            Press(HUD_BUTTON.HUD_TUTORIAL_CONTINUE);
            Assert.False(tutorial.tips_root.activeSelf);
            Press(HUD_BUTTON.HUD_TUTORIAL_SKIP);
            Until(() => tutorial.overlay.activeSelf, 3);
            Assert.True(tutorial.trick_complete.activeSelf && tutorial.replay_button.activeSelf && tutorial.quit_button.activeSelf);
            if (attempt == 0)
            {
                Press(HUD_BUTTON.HUD_TUTORIAL_REPLAY);
                Assert.False(tutorial.overlay.activeSelf || tutorial.quit_button.activeSelf);
                Until(() => tutorial.tap_to_continue.activeSelf, 1);
            }
        }
        Press(HUD_BUTTON.HUD_TUTORIAL_MAIN_MENU);
        Run(0.2f);
        Assert.Equal(MainMenu.State.TrickBible, menu.state);
        Assert.True(menu.trickBibleTransition.targetObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
