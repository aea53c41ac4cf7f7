using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

// The game itself: the InGameUI scene loaded from the booted menu scene, played by frames and the mouse (one finger).
// Positions are physics (Box2D) points; the hoop's opening is at Hoop(y).
public class GameplayTests
{
    const float DT = 0.02f;
    static Vector2 finger;

    static Vector2 Hoop(float y) { return new Vector2(SIFGameWorld.instance.GetHoopCenter().x, y); }

    // The next ball of this type that nobody touched yet, once it is on screen.
    static BallState NextBall(BallType type = BallType.STANDARD_BALL)
    {
        BallState ball = null;
        for (int i = 0; i < 500 && ball == null; i++)
        {
            Engine.Step(DT);
            ball = SIFGameWorld.instance.ballsSpawned.FirstOrDefault(b => b != null && b.body != null && b.type == type && !b.ball_touched);
        }
        Run(0.1f);
        return ball;
    }

    static void Finger(Vector2 at)
    {
        finger = at;
        Input.SetMousePosition(SIFGameWorld.instance.WorldToScreenCoordinates(at));
        Engine.Step(DT);
    }

    static void Touch(Vector2 at)
    {
        Input.SetMouseButton(0, true);
        Finger(at);
    }

    // Moves the held finger to each point in turn, 0.2 units a frame.
    static void MoveTo(params Vector2[] points)
    {
        foreach (Vector2 to in points)
            while ((to - finger).magnitude > 0.001f)
                Finger(finger + ((to - finger).magnitude > 0.2f ? (to - finger).normalized * 0.2f : to - finger));
    }

    static void Release()
    {
        Input.SetMouseButton(0, false);
        Engine.Step(DT);
    }

    // Grabs the next ball, carries it over the hoop and lets it go.
    static BallState Dunk()
    {
        BallState ball = NextBall();
        Touch(ball.body.position);
        MoveTo(new Vector2(ball.body.position.x, 3.5f), Hoop(3.5f), Hoop(3f));
        Release();
        Run(0.5f);
        return ball;
    }

    // Swings the held ball round a 420 degree circle (drawn counter-clockwise, slowly enough to fill the ball's
    // path history) that ends going down into the hoop.
    static void Windmill()
    {
        Vector2 center = Hoop(3.8f) + new Vector2(1.2f, 0f);
        MoveTo(center + new Vector2(-0.6f, 1.04f));
        for (int i = 0; i <= 250; i++)
        {
            float a = (-240f + 420f * i / 250) * Mathf.PI / 180f;
            Finger(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 1.2f);
        }
        MoveTo(Hoop(2.2f));
        Release();
        Run(1f);
    }

    [Fact]
    public void BallsAreDispatchedInSets()
    {
        Play(GameMode.PHASE_TIMER_MODE);
        GameEventManager events = SIFGameWorld.instance.GetGameEvents();
        int spawned = 0;
        var sets = new List<int>();
        events.OnBallSpawned.AddListener(ball => spawned++);
        events.OnSetComplete.AddListener(id => sets.Add(spawned));
        Run(8f);
        Assert.Equal(new[] { 3, 6 }, sets);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ABallLetGoOverTheHoopFallsThroughBothTriggersAndScores()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        BallState ball = Dunk();
        Run(1f);
        Assert.True(ball.ball_hit_score_trigger && ball.ball_hit_bottoms_up_trigger && ball.ball_scored);
        Assert.Equal(10, game.score);
        Assert.Equal("10", GameHud.instance.score_label.text);
        Assert.Equal("Dunk Streak: 1", GameHud.instance.dunk_streak.text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AWindmillDrawnWhileHoldingABallIsScoredAsACombo()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        Touch(NextBall().body.position);
        Windmill();
        Assert.Equal(10 + 10, game.score);
        Assert.Equal(1, GestureTracker.instance.GetNumUniqueChains());
        Assert.Equal(1, Engine.FindLive<Transform>().Count(t => t.name == "WINDMILL" && t.gameObject.activeSelf));
    }

    [Fact]
    public void ABottomsUpThenAnAlleyOopThenADunkScoreATwoTrickCombo()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        BallState ball = NextBall();
        Touch(ball.body.position);
        MoveTo(new Vector2(ball.body.position.x, 3.5f), Hoop(1.0f), Hoop(0.6f), Hoop(1.4f));
        Release();
        Assert.True(ball.bottoms_up);
        for (int i = 0; i < 200 && !ball.ball_tossed; i++) Engine.Step(DT);
        Run(0.5f);
        Assert.True(ball.body.position.y > 8f && ball.body.position.y < 12f);
        Touch(ball.body.position);
        Assert.Equal("x2 COMBO", GameHud.instance.combo_string.text);
        MoveTo(Hoop(3.5f), Hoop(3f));
        Release();
        Until(() => Engine.FindLive<Text>().Any(text => text.name == "label" && text.text == "2X COMBO"), 1f);
        Run(1f);
        Assert.Equal(18 + 16 + 10, game.score);
    }

    static int FoulIconsLeft()
    {
        return GameHud.instance.fouls_root.GetComponentsInChildren<Image>().Length;
    }

    [Fact]
    public void ADroppedBallEndsTheStreakAndIsAFoulInArcade()
    {
        Play(GameMode.PHASE_SURVIVAL_MODE);
        Dunk();
        Assert.Equal("Dunk Streak: 1", GameHud.instance.dunk_streak.text);
        int icons = FoulIconsLeft();
        bool dropped = false;
        SIFGameWorld.instance.GetGameEvents().OnBallDestroyed.AddListener(ball => dropped = true);
        for (int i = 0; i < 500 && !dropped; i++) Engine.Step(DT);
        Assert.Equal("Dunk Streak: 0", GameHud.instance.dunk_streak.text);
        Assert.Equal(icons - 1, FoulIconsLeft());
    }

    [Fact]
    public void ADunkedBombExplodesAndClearsTheCourt()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        NextBall();
        GameObject bomb = game.GetBallDispatcher().SpawnBall("BadBall", new Vector3(10f, 0f, 0f), new Vector2(-3f, 14f));
        Run(0.2f);
        Touch(bomb.GetComponent<Rigidbody2D>().position);
        MoveTo(Hoop(3.5f), Hoop(2.2f));
        Release();
        Run(0.2f);
        Assert.Empty(SIFGameWorld.instance.ballsSpawned);
        Assert.True(game.GetBallDispatcher().pause_time > 0f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ASwattedBombCounts()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        GameObject bomb = game.GetBallDispatcher().SpawnBall("BadBall", new Vector3(10f, 0f, 0f), new Vector2(-3f, 14f));
        Run(0.2f);
        Touch(bomb.GetComponent<Rigidbody2D>().position);
        MoveTo(new Vector2(23f, 5f));
        Release();
        Assert.Equal(1, Profile.activeProfile.BombsSwatted);
        Assert.False(bomb);
    }

    [Fact]
    public void TheFullMascotMeterCallsTheRobotForItsTime()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        game.mascot_fill_rate = 1f;
        Dunk();
        Assert.Equal(HUD_MASCOT_STATE.HUD_MASCOT_READY, GameHud.instance.mascot_meter.mascot_state);
        GameHud.instance.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_MASCOT);
        Run(0.1f);
        Assert.Equal(MASCOT_STATE.ACTIVE, game.mascot_state);
        Assert.All(game.GetBallDispatcher().GetPaths(), path => Assert.Equal("BadBall", path.type));
        Run(8.5f);
        Assert.Equal(MASCOT_STATE.ACTIVE, game.mascot_state);
        Run(1f);
        Assert.Equal(MASCOT_STATE.INACTIVE, game.mascot_state);
        Assert.Contains(game.GetBallDispatcher().GetPaths(), path => path.type == "StandardBall");
        Assert.Equal(1, game.mascots_used);
    }

    [Fact]
    public void HangingOnTheHoopAfterADunkScoresHangTime()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        BallState ball = NextBall();
        Touch(ball.body.position);
        MoveTo(new Vector2(ball.body.position.x, 3.5f), Hoop(3.5f), Hoop(2.2f));
        Run(0.5f);
        Assert.True(ball.ball_scored);
        int hanging = game.score;
        Assert.True(hanging > 10);
        Run(0.5f);
        Assert.True(game.score > hanging);
        Release();
        hanging = game.score;
        Run(0.5f);
        Assert.Equal(hanging, game.score);
        Assert.True(Profile.activeProfile.TotalHangtime > 0f);
    }

    [Fact]
    public void OvertimeStartsAtItsScoreTierAndEndsInTheResults()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        Run(0.1f);
        Assert.Equal(OvertimeTier.NONE, game.CalculateOvertime(499));
        game.IncreaseScore(2500, 0f);
        Assert.Equal(OvertimeTier.SILVER, game.CalculateOvertime(game.score));
        Assert.Equal(Localization.Instance.Translate("OVERTIME_SILVER"), GameHud.instance.overtime_description.GetComponent<Text>().text);
        GameHud.instance.SetTimer(0.05f);
        Run(3f);
        Assert.Equal(GAME_PHASE.PHASE_OVERTIME, game.curr_phase);
        Assert.True(GameHud.instance.IsOvertimePopupUp());
        GameHud.instance.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_OVERTIME_POPUP);
        Run(1f);
        Assert.True(SIFGameWorld.instance.overtime_background.activeSelf);
        Assert.Contains(SIFGameWorld.instance.ballsSpawned, b => b != null && b.type >= BallType.BRONZE_BALL);
        for (int i = 0; i < 2000 && game.curr_phase != GAME_PHASE.PHASE_RESULTS; i++) Engine.Step(DT);
        Assert.Equal(GAME_PHASE.PHASE_RESULTS, game.curr_phase);
        Assert.False(SIFGameWorld.instance.overtime_background.activeSelf);
    }

    [Fact]
    public void TimeAttackEndsWhenTheHudTimerRunsOutAndTheResultsReachTheProfile()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        int crowns = Profile.activeProfile.CrownsCurrency;
        Dunk();
        Assert.InRange(int.Parse(GameHud.instance.hud_timer.label.text), 55, 59);
        for (int i = 0; i < 4000 && game.curr_phase == GAME_PHASE.PHASE_GAME; i++) Engine.Step(DT);
        Assert.Equal(GAME_PHASE.PHASE_GAME_OVER, game.curr_phase);
        Assert.InRange(game.total_game_time, 59.5f, 60.5f);
        Run(3.5f);
        Assert.Equal(GAME_PHASE.PHASE_RESULTS, game.curr_phase);
        Assert.True(game.final_score >= game.score && game.score == 10);
        Assert.Equal(4, GameHud.instance.results_screen.GetBonusVector().Count);
        Assert.True(GameHud.instance.results_screen.results_root.activeSelf);
        Assert.Equal(game.final_score, Profile.activeProfile.GetHighScore(ModeHighScore.TimeTrial));
        Assert.Equal(crowns + 5, Profile.activeProfile.CrownsCurrency);
        Assert.Equal(1, Profile.activeProfile.GamesPlayed);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ArcadeEndsAtTheThirdFoulAndSuddenDeathAtTheFirst()
    {
        GameModeBase game = Play(GameMode.PHASE_SURVIVAL_MODE);
        int dropped = 0;
        SIFGameWorld.instance.GetGameEvents().OnBallDestroyed.AddListener(ball => dropped++);
        for (int i = 0; i < 2000 && dropped < 2; i++) Engine.Step(DT);
        Run(0.1f);
        Assert.Equal(GAME_PHASE.PHASE_GAME, game.curr_phase);
        for (int i = 0; i < 2000 && dropped < 3; i++) Engine.Step(DT);
        Run(0.1f);
        Assert.Equal(GAME_PHASE.PHASE_GAME_OVER, game.curr_phase);
        Assert.Equal(0, FoulIconsLeft());

        game = Play(GameMode.PHASE_SUDDEN_DEATH_MODE);
        dropped = 0;
        SIFGameWorld.instance.GetGameEvents().OnBallDestroyed.AddListener(ball => dropped++);
        for (int i = 0; i < 1000 && dropped < 1; i++) Engine.Step(DT);
        Engine.Step(DT);
        Assert.Equal(GAME_PHASE.PHASE_GAME_OVER, game.curr_phase);
        Run(4f);
        Assert.Equal(GAME_PHASE.PHASE_RESULTS, game.curr_phase);
        Assert.Equal(game.final_score, Profile.activeProfile.GetHighScore(ModeHighScore.SuddenDeath));
    }

    [Fact]
    public void PauseStopsTheGameAndResumeRestartAndQuitWork()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE);
        Run(1f);
        GameHud hud = GameHud.instance;
        hud.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_PAUSE);
        float time = hud.hud_timer.time;
        Run(1f);
        Assert.True(hud.pause_menu.activeSelf);
        Assert.Equal(time, hud.hud_timer.time);
        hud.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_RESUME);
        Run(1f);
        Assert.False(hud.pause_menu.activeSelf);
        Assert.True(hud.hud_timer.time < time);

        hud.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_RESTART);
        Run(0.5f);
        GameModeBase restarted = Engine.FindLive<GameModeBase>().Single();
        Assert.NotSame(game, restarted);
        Assert.Equal(GAME_PHASE.PHASE_INTRO, restarted.curr_phase);

        Run(5f);
        GameHud.instance.ButtonPressed((int)HUD_BUTTON.HUD_BUTTON_QUIT);
        Run(0.5f);
        Assert.Empty(Engine.FindLive<GameModeBase>());
        Assert.Null(GameObject.Find("InGameUI"));
        Assert.True(MainMenu.Instance.gameObject.activeInHierarchy);
        Assert.Empty(Engine.Errors);
        // the games are gone, and their rank-up listeners with them
        Assert.DoesNotContain("ProgressionType=Rank", Log(() => Profile.activeProfile.IncreaseXp(20500)));
    }

    // A shared popup raised again before it expires stays up for its new time.
    [Fact]
    public void ASharedPopupRaisedAgainLastsItsNewTime()
    {
        Play(GameMode.PHASE_TIMER_MODE);
        GameObject banner = PopupManager.instance.RaisePopup(PopupType.POPUPTYPE_BANNER, 1f);
        Run(0.5f);
        PopupManager.instance.RaisePopup(PopupType.POPUPTYPE_BANNER, 1f);
        Run(0.7f);
        Assert.True(banner.activeSelf);
        Run(0.5f);
        Assert.False(banner.activeSelf);
    }

    // A ball's effects: an attachment set beforehand follows its body, a particle trail at rate zero emits nothing
    // (and does not stall the frame), and a force pushes by the physics step whatever the frame rate.
    [Fact]
    public void BallEffectsHoldWithTheirSettingsAndAnyFrameRate()
    {
        Play(GameMode.PHASE_TIMER_MODE);
        GameObject ball = new GameObject("ball");
        ball.SetActive(false);
        Rigidbody2D body = ball.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        GameObject art = new GameObject("art");
        art.AddComponent<MeshRenderer>();
        art.AddComponent<GlobalParticleTrail>().rate = 0f;
        ball.AddComponent<PhysicsAttachment>().attachment = art;
        ball.AddComponent<ForceComponent>().direction = new Vector3(1f, 0f, 0f);
        ball.SetActive(true);
        System.Threading.Tasks.Task frames = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 20; i++) Engine.Step(0.01f); });
        Assert.True(frames.Wait(5000));
        Assert.Empty(Engine.Errors);
        Assert.Equal(SIFGameWorld.instance.GetWorldPositionBox2D(body.position), art.transform.position);
        Assert.InRange(body.velocity.x, 0.15f, 0.25f);
    }

    [Fact]
    public void TheFirstGameTeachesADunkASwatAndAWindmillBeforePlay()
    {
        GameModeBase game = Play(GameMode.PHASE_TIMER_MODE, false);
        Assert.Equal(GAME_PHASE.PHASE_TUTORIAL, game.curr_phase);
        Dunk();
        Run(2f);
        Touch(NextBall(BallType.BAD_BALL).body.position);
        MoveTo(new Vector2(23f, 5f));
        Release();
        Run(2f);
        Assert.Equal(Gesture.WINDMILL, game.tutorial_trick);
        GameHud.instance.ButtonPressed((int)HUD_BUTTON.HUD_TUTORIAL_CONTINUE);
        Touch(NextBall().body.position);
        Windmill();
        Run(1f);
        Assert.True(Profile.activeProfile.TutorialCompleted);
        Assert.Equal(GAME_PHASE.PHASE_321, game.curr_phase);
        Assert.Empty(Engine.Errors);
    }
}
