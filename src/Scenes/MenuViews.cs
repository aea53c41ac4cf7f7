using UnityEngine;
using UnityEngine.UI;

// The results and tutorial screens of the InGameUI scene, and the plain UI pieces the scene builders use: blank art,
// the named children and references the code looks up.
public static class MenuViews
{
    public static GameObject Node(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.SetActive(active);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Pic(Transform parent, string name, bool active = true)
    {
        GameObject go = Node(parent, name, active);
        go.AddComponent<Image>();
        return go;
    }

    public static Text Label(Transform parent, string name, string text, bool active = true)
    {
        Text label = Node(parent, name, active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    // Children 1..HS_MAX of ResultsScreen.hints: the general hints, then the "trick learned" page.
    static readonly string[] HINTS = {
        "Dunk ball after ball to build a streak.",
        "Chain tricks before a dunk for a combo bonus.",
        "Swat the bombs away before they reach the hoop.",
        "Fill the mascot meter, then tap it to call your mascot.",
        "New trick learned! Practise it in the Trick Bible." };

    // A row of the scoreboard: children glow, image, name, value (enum BONUS).
    static GameObject BonusRow(Transform parent, string name)
    {
        GameObject row = Node(parent, name, false);
        Pic(row.transform, "glow");
        Pic(row.transform, "image");
        Label(row.transform, "name", "");
        Label(row.transform, "value", "");
        return row;
    }

    // Active from the start (its Start runs before the game ends); the results themselves wait under results_root.
    public static ResultsScreen BuildResultsScreen(Transform parent)
    {
        GameObject menu = Node(parent, "results_menu", false);
        ResultsScreen rs = menu.AddComponent<ResultsScreen>();
        Transform root = Node(menu.transform, "contents_results", false).transform;
        rs.results_root = root.gameObject;
        rs.background = Pic(root, "background");
        rs.speech_bubble = Pic(root, "speech_bubble");
        Label(rs.speech_bubble.transform, "comment", "");
        rs.king_image = Node(root, "king_image");
        foreach (string mood in new[] { "king_poor", "king_okay", "king_good", "king_tut1" })
            Pic(rs.king_image.transform, mood, false);

        rs.results = Node(root, "results");
        Transform score = (rs.results_score = Node(rs.results.transform, "results_score")).transform;
        rs.score_title = Label(score, "score_title", "Score");
        rs.score_total = Label(score, "score_total", "0");
        rs.score_best_header = Label(score, "score_best_header", "BEST").gameObject;
        rs.score_best = Label(score, "score_best", "0");
        rs.score_high_score = Label(score, "score_high_score", "NEW HIGH SCORE", false).gameObject;
        Transform bonuses = (rs.results_bonuses = Node(rs.results.transform, "results_bonuses", false)).transform;
        rs.bonus_streak = BonusRow(bonuses, "bonus_streak");
        rs.bonus_one = BonusRow(bonuses, "bonus_one");
        rs.bonus_two = BonusRow(bonuses, "bonus_two");
        rs.bonus_three = BonusRow(bonuses, "bonus_three");
        rs.rank_bonus_label = Label(bonuses, "rank_bonus_label", "", false);
        Transform crowns = (rs.results_crowns = Node(rs.results.transform, "results_crowns", false)).transform;
        rs.crowns_glow = Pic(crowns, "crowns_glow");
        rs.crowns_value = Label(crowns, "crowns_value", "0");
        rs.results_coinnum = Pic(rs.results.transform, "results_coinnum", false);
        rs.crowns_total = Label(rs.results_coinnum.transform, "crowns_total", "0");
        Transform ranking = (rs.results_ranking = Node(rs.results.transform, "results_ranking", false)).transform;
        rs.rankings_title = Label(ranking, "rankings_title", "");
        rs.rankings_bar = Pic(ranking, "rankings_bar");
        rs.rankings_bar_fill = Pic(ranking, "rankings_bar_fill");
        ((RectTransform)rs.rankings_bar_fill.transform).sizeDelta = new Vector2(400, 20);
        rs.rankings_bar_cap = Pic(ranking, "rankings_bar_cap");
        ((RectTransform)rs.rankings_bar_cap.transform).sizeDelta = new Vector2(20, 20);
        rs.rankings_bar_glow = Pic(ranking, "rankings_bar_glow", false);
        rs.rankings_bonus = Label(ranking, "rankings_bonus", "", false);
        rs.rankings_continue = Label(ranking, "btn_continue", "CONTINUE", false).gameObject;

        rs.tap_to_continue = Label(root, "tap_to_continue", "TAP TO CONTINUE");
        rs.victory_popup = Node(root, "victory_popup", false);
        Label(rs.victory_popup.transform, "victory", "YOU ARE THE SLAM DUNK KING!");
        Label(rs.victory_popup.transform, "btn_close", "CLOSE");
        rs.corner_score = Node(root, "corner_score", false);
        Label(rs.corner_score.transform, "value", "0");

        rs.hints = Node(root, "hints");
        Pic(rs.hints.transform, "frame");
        foreach (string hint in HINTS)
            Label(rs.hints.transform, "hint", hint, false);

        rs.buttons = Node(root, "buttons");
        rs.replay_btn = Label(rs.buttons.transform, "btn_replay", "REPLAY").gameObject;
        Label(rs.buttons.transform, "btn_quit", "QUIT");
        rs.affordable_icon = Pic(Label(rs.buttons.transform, "btn_shop", "SHOP").transform, "affordable", false);
        Label(rs.buttons.transform, "btn_changemascot", "MASCOT");
        rs.game_center_btn = Label(root, "btn_gamecenter", "MY GAME", false).gameObject;
        rs.btn_facebook = Pic(root, "btn_facebook", false);
        rs.btn_twitter = Pic(root, "btn_twitter", false);
        menu.SetActive(true);
        return rs;
    }

    public static TutorialScreen BuildTutorialScreen(Transform parent)
    {
        GameObject screen = Node(parent, "tutorial_screen", false);
        TutorialScreen ts = screen.AddComponent<TutorialScreen>();
        Transform root = (ts.root = Node(screen.transform, "tutorial_root", false)).transform;
        ts.overlay = Pic(root, "overlay");
        ts.tip_background = Pic(root, "tip_background");
        ts.tips_root = Node(root, "contents_hints");
        Pic(ts.tips_root.transform, "frame");
        for (Gesture g = Gesture.WINDMILL; g < Gesture.NUM_GESTURES; g++)
            Label(ts.tips_root.transform, "tip_" + g, "TIP: " + g);
        ts.tap_to_continue = Label(root, "tap_to_continue", "TAP TO CONTINUE").gameObject;
        ts.try_again = Label(root, "try_again", "TRY AGAIN").gameObject;
        ts.trick_complete = Label(root, "trick_complete", "TRICK COMPLETE!").gameObject;
        ts.replay_button = Label(root, "btn_tutorial_replay", "REPLAY").gameObject;
        ts.quit_button = Label(root, "btn_tutorial_quit", "QUIT").gameObject;
        ts.skip_button = Label(root, "btn_tutorial_skip", "SKIP").gameObject;
        ts.king = Pic(root, "king");
        screen.SetActive(true);
        return ts;
    }
}
