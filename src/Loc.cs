/*
 * Loc turns text keys into display strings from two in-memory tables, one English and one Polish,
 * and picks the table through IsPolish. IsPolish reads the language pick in Plugin's configuration
 * and, when neither language is forced, follows the game's own selected language. Get looks the
 * key up in the chosen table, then in the English one, and finally returns the key itself, so a
 * missing text appears as its own key and does not throw. The overload with arguments runs
 * string.Format over the resolved template. T is the same lookup tied to the current language.
 */
using System.Collections.Generic;

namespace Chronicles;

// The saga's own voice: English and Polish texts for every line the mod speaks.
// The language follows the configured pick, or else the player's game language.
internal static class Loc
{
    /// <summary>
    /// Nothing is cached: the value is worked out again on every read. A change to the configured
    /// language or to the game language therefore applies to the next lookup without a restart.
    /// </summary>
    public static bool IsPolish
    {
        // The checks run in order, and the first one that decides wins. Example: with the config
        // set to English and the game set to Polish, the second check returns false and the game
        // is never asked.
        get
        {
            // If the configuration entry has not been bound yet, the answer is English.
            if (Plugin.Language == null) return false;
            // An explicit configured language overrides whatever the game is set to.
            if (Plugin.Language.Value == SagaLanguage.Polish) return true;
            if (Plugin.Language.Value == SagaLanguage.English) return false;
            // Any other SagaLanguage value reaches this point and lets the game's language decide.
            try
            {
                // Only an exact match with the string "Polish" selects Polish. Any other game
                // language, or a missing Localization instance, gives English. The catch also
                // turns any exception from the query into English, so resolving a text never fails
                // because of the language check.
                return Localization.instance != null
                    && Localization.instance.GetSelectedLanguage() == "Polish";
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// The English table is the fallback for every lookup, so every key a caller uses should exist
    /// here. Templates use composite-format slots whose meaning is set by the caller's argument
    /// order. A template may skip slots: v_boss_solo_1 uses only {0} and {1}, while v_boss_solo_0
    /// also uses {3}. string.Format ignores extra arguments, so one argument list can serve several
    /// variants of the same event. Keys with numeric suffixes (cat_, bin_, bnom_) are built from
    /// numbers. bin_ has a 0 entry and bnom_ does not, so a bnom_0 lookup returns the raw key.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        ["title"] = "Chronicles of Valteren",
        ["subtitle"] = "Day {0} · {1} verses · the saga began {2}",
        ["subtitle_empty"] = "Day {0} · the saga has not begun yet",

        ["cat_0"] = "All",
        ["cat_1"] = "Battles",
        ["cat_2"] = "Fallen",
        ["cat_3"] = "Explorers",
        ["cat_4"] = "Gods",
        ["cat_5"] = "Guilds",
        ["cat_6"] = "Villages",
        ["cat_7"] = "Skald",

        ["day"] = "Day {0}",
        ["older"] = "Older verses…",
        ["loading"] = "The skald is reading the stone…",
        ["empty"] = "Nothing has been carved here yet.",

        ["heroes_title"] = "Heroes of the saga",
        ["h_bosses"] = "Boss slayers",
        ["h_deaths"] = "Regulars of Valhalla",
        ["h_firsts"] = "Pathfinders",
        ["h_bosslist"] = "Bosses felled",
        ["h_stats"] = "{0} heroes · {1} boss kills",
        ["h_none"] = "nobody yet",

        ["hint"]      = "The server carves here every deed of every Viking of Valteren. Admins: saga add <text> · saga del <id> · saga last",
        ["hover_name"] = "Runestone of the Chronicles",
        ["hover_read"] = "Read the saga",
        ["hover_latest"] = "Latest verse:",

        ["piece_desc"] = "A tall runestone where the skalds carve the saga of Valteren: bosses slain, lands discovered, deaths absurd and glorious. Interact to read.",
        ["msg_new"] = "Saga: {0}",
        ["and"]     = "and",
        ["god_odin"] = "Odin",  ["god_thor"] = "Thor", ["god_freya"] = "Freyja", ["god_njord"] = "Njord", ["god_loki"] = "Loki",
        ["godg_odin"] = "Odin", ["godg_thor"] = "Thor", ["godg_freya"] = "Freyja", ["godg_njord"] = "Njord", ["godg_loki"] = "Loki",

        ["bin_0"] = "somewhere in the wilds", ["bin_1"] = "in the Meadows", ["bin_8"] = "in the Black Forest", ["bin_2"] = "in the Swamp",
        ["bin_4"] = "in the Mountains", ["bin_16"] = "on the Plains", ["bin_256"] = "on the open sea", ["bin_512"] = "in the Mistlands",
        ["bin_32"] = "in the Ashlands", ["bin_64"] = "in the Deep North",

        ["bnom_1"] = "the Meadows", ["bnom_8"] = "the Black Forest", ["bnom_2"] = "the Swamp",
        ["bnom_4"] = "the Mountains", ["bnom_16"] = "the Plains", ["bnom_256"] = "the Ocean", ["bnom_512"] = "the Mistlands",
        ["bnom_32"] = "the Ashlands", ["bnom_64"] = "the Deep North",

        // Boss falls, solo and group
        ["v_boss_first"]   = "For the first time since the world was young, {0} has fallen. The deed belongs to {1} — let the skalds never forget it.",
        ["v_boss_0"]       = "{0} fell once more before {1}. The saga now counts {2} such falls.",
        ["v_boss_1"]       = "{1} challenged {0}, and the beast did not rise again. It was its {3} death on Valteren.",
        ["v_boss_2"]       = "Steel sang and {0} was silenced. The glory goes to {1}.",
        ["v_boss_solo_0"]  = "With no shield-brothers and no fear, {1} faced {0} — and walked away. It was the {3} fall of the beast.",
        ["v_boss_solo_1"]  = "{1} needed no war band: {0} fell to a single Viking.",

        // Player kills
        ["v_d_pvp_0"]      = "Viking blood spilled by a Viking hand: {3} slew {0} {1}. Such things are not forgotten.",
        ["v_d_pvp_1"]      = "{3} and {0} settled their quarrel {1}. Only {3} walked away.",
        ["v_d_weak_0"]     = "{0} met their end {1} at the hands of a mighty {2}. The skalds will tell it with a straight face, if they can.",
        ["v_d_weak_1"]     = "Let it be written that {0} was slain {1} by a fearsome {2}. Valhalla laughed for an hour.",

        // Environment deaths (3..24)
        ["v_d_env3_0"]     = "The ground {1} rose to meet {0} far faster than expected. Odin's ravens noted the height.",
        ["v_d_env3_1"]     = "{0} trusted the cliffs {1} more than the cliffs deserved. The fall was long; the landing, final.",
        ["v_d_env4_0"]     = "{0} tried to drink the sea {1} and lost. Rán's nets are fuller tonight.",
        ["v_d_env4_1"]     = "The waves {1} closed over {0}. Rán keeps what she takes.",
        ["v_d_env5_0"]     = "{0} came too close to the fire {1} and became part of it.",
        ["v_d_env6_0"]     = "The cold {1} crept into the bones of {0} and stayed there.",
        ["v_d_env7_0"]     = "Poison did quietly {1} what no blade could: {0} is no more.",
        ["v_d_env8_0"]     = "The waters {1} proved deadlier than any foe for {0}.",
        ["v_d_env9_0"]     = "{0} lit a fire without a smoke hole. The smoke did the rest.",
        ["v_d_env10_0"]    = "{0} sailed to the very edge of the world and learned that it is real.",
        ["v_d_env11_0"]    = "Something heavy fell on {0} {1}. The saga does not say what, only that it was heavy.",
        ["v_d_env12_0"]    = "{0} was run down {1} by their own cart. The cart shows no remorse.",
        ["v_d_env13_0"]    = "The forest takes its revenge: a tree felled with great skill by {0} landed exactly on {0}.",
        ["v_d_env13_1"]    = "{0} shouted \"Timber!\" a heartbeat too late {1}.",
        ["v_d_env14_0"]    = "{0} faced the most dangerous foe of all — their own hand — and lost.",
        ["v_d_env15_0"]    = "The roof that was meant to shelter {0} came down upon them {1}.",
        ["v_d_env16_0"]    = "{0} was cut down {1} by a ballista. Somebody built it well.",
        ["v_d_env17_0"]    = "The ship turned on its own crew {1}: {0} did not survive the voyage.",
        ["v_d_env18_0"]    = "A stalactite chose {0} {1}. Caves remember who disturbs them.",
        ["v_d_env19_0"]    = "A catapult stone found {0} {1}.",
        ["v_d_env20_0"]    = "Fire rained from the sky {1} and found {0}.",
        ["v_d_env21_0"]    = "{0} went for a swim in the boiling sea of the Ashlands. Once.",
        ["v_d_env22_0"]    = "{0} stepped into the lava {1}. The lava did not step back.",
        ["v_d_env23_0"]    = "{0} was fed to the obliterator. Nothing was left to bury.",
        ["v_d_env24_0"]    = "A drawbridge closed on {0} {1}. Mind the gap.",

        // Death by monster
        ["v_d_foe_0"]      = "{0} fell {1}, slain by {2}.",
        ["v_d_foe_1"]      = "{2} ended the journey of {0} {1}.",
        ["v_d_other_0"]    = "{0} died {1} in a way the skalds still cannot explain.",

        // Milestone death remark
        ["v_d_milestone"]  = "That was their {0} death; the Valkyries greet them by name now.",

        // Biome first steps
        ["v_biome_land_0"] = "{0} was the first of all Vikings to set foot {1}. Where one goes, others will follow.",
        ["v_biome_land_1"] = "No Viking of Valteren had seen {2} before {0}. Now the way is known.",
        ["v_biome_ocean_0"]= "{0} was the first to sail out onto the open sea. Beyond the horizon, Njord waits.",

        // Newcomer
        ["v_newcomer_0"]   = "A Valkyrie descends over Valteren and leaves {0} on its shores — the {1} soul to walk these lands.",
        ["v_newcomer_1"]   = "The Valkyries brought a new warrior: {0}. The saga of Valteren has its {1} hero.",

        // Raids
        ["v_raid_0"]       = "Trouble came for {0} {1}: <i>{2}</i>",
        ["v_raid_nobody_0"]= "Trouble stirred {1}: <i>{2}</i>",

        // Gods / blót
        ["v_god_chosen_0"] = "{0} has joined the Chosen of {2}. The god's gaze rests upon them.",
        ["v_god_legend_0"] = "{0} has become a Legend of {2}. Few mortals ever stand so close to the gods.",
        ["v_blot_end_0"]   = "The Blót of {1} is over: {2} Vikings brought their gifts, and the god was pleased.",
        ["v_blot_failed_0"] = "The Blót of {1} ended with gifts worth {2} of the {3} the god demanded. {0} turned away, disappointed.",

        // Guilds
        ["v_guild_found_0"]  = "{0} founded the guild <b>[{1}] {2}</b>. A new banner rises over Valteren.",
        ["v_guild_level_0"]  = "The guild <b>[{0}] {1}</b> grows in strength and reaches level {2}.",
        ["v_guild_ach_0"]    = "The guild <b>[{0}] {1}</b> earned golden glory: {2}.",
        ["v_guild_banner_0"] = "{0} planted the banner of <b>[{1}] {2}</b> and claimed the land around it.",
        ["v_guild_disband_0"]= "The guild <b>[{0}] {1}</b> is no more. Its banner has been lowered.",

        // Village saga quests
        ["v_vv_saga_0"]    = "{0} closed a chapter of the village saga: <i>{1}</i>.",
        ["v_vv_tales_0"]   = "{0} has heard every tale the village skalds know. Few remember so much.",
        ["v_vv_tier_0"]    = "The villagers now call {0} by a new name: <b>{1}</b>.",

        // Skald commentary
        ["v_skald"]        = "The skald {1} carves: <i>{0}</i>",
        ["v_skald_anon"]   = "The skald carves: <i>{0}</i>",
    };

    /// <summary>
    /// The Polish table shares the English key set. A key left out here still resolves, but to the
    /// English text. Slot indices must mean the same as in English, because callers pass one
    /// argument list for both languages. Word order can still differ: v_d_weak_1 puts {1} before
    /// {2}, and v_raid_0 puts {1} before {0}. In English the godg_ entries repeat the god_ names.
    /// In Polish they hold the inflected form that v_god_chosen_0 and v_blot_end_0 need after their
    /// nouns.
    /// </summary>
    private static readonly Dictionary<string, string> Pl = new()
    {
        ["title"] = "Kroniki Valteren",
        ["subtitle"] = "Dzień {0} · wersów: {1} · saga trwa od {2}",
        ["subtitle_empty"] = "Dzień {0} · saga jeszcze się nie zaczęła",

        ["cat_0"] = "Wszystko",
        ["cat_1"] = "Bitwy",
        ["cat_2"] = "Polegli",
        ["cat_3"] = "Odkrywcy",
        ["cat_4"] = "Bogowie",
        ["cat_5"] = "Gildie",
        ["cat_6"] = "Wioski",
        ["cat_7"] = "Skald",

        ["day"] = "Dzień {0}",
        ["older"] = "Starsze wersy…",
        ["loading"] = "Skald odczytuje kamień…",
        ["empty"] = "Nic tu jeszcze nie wyryto.",

        ["heroes_title"] = "Bohaterowie sagi",
        ["h_bosses"] = "Pogromcy bossów",
        ["h_deaths"] = "Stali bywalcy Valhalli",
        ["h_firsts"] = "Przecierający szlaki",
        ["h_bosslist"] = "Pokonani bossowie",
        ["h_stats"] = "Bohaterów: {0} · zabitych bossów: {1}",
        ["h_none"] = "jeszcze nikt",

        ["hint"]       = "Serwer ryje tu każdy czyn każdego Wikinga Valteren. Admini: saga add <tekst> · saga del <id> · saga last",
        ["hover_name"] = "Kamień Kronik",
        ["hover_read"] = "Czytaj sagę",
        ["hover_latest"] = "Najnowszy wers:",

        ["piece_desc"] = "Wysoki kamień runiczny, na którym skaldowie ryją sagę Valteren: pokonanych bossów, odkryte krainy, śmierci absurdalne i chwalebne. Użyj, by czytać.",
        ["msg_new"] = "Saga: {0}",
        ["and"]     = "i",
        ["god_odin"] = "Odyn",  ["god_thor"] = "Thor", ["god_freya"] = "Freja", ["god_njord"] = "Njord", ["god_loki"] = "Loki",
        ["godg_odin"] = "Odyna", ["godg_thor"] = "Thora", ["godg_freya"] = "Frei", ["godg_njord"] = "Njorda", ["godg_loki"] = "Lokiego",

        ["bin_0"] = "gdzieś w dziczy", ["bin_1"] = "na Łąkach", ["bin_8"] = "w Czarnym Lesie", ["bin_2"] = "na Bagnach",
        ["bin_4"] = "w Górach", ["bin_16"] = "na Równinach", ["bin_256"] = "na otwartym morzu", ["bin_512"] = "w Mglistych Ziemiach",
        ["bin_32"] = "w Popielnych Ziemiach", ["bin_64"] = "na Dalekiej Północy",

        ["bnom_1"] = "Łąki", ["bnom_8"] = "Czarny Las", ["bnom_2"] = "Bagna",
        ["bnom_4"] = "Góry", ["bnom_16"] = "Równiny", ["bnom_256"] = "Ocean", ["bnom_512"] = "Mgliste Ziemie",
        ["bnom_32"] = "Popielne Ziemie", ["bnom_64"] = "Daleka Północ",

        ["v_boss_first"]   = "Po raz pierwszy, odkąd świat jest młody, pada {0}. Ten czyn należy do: {1}. Niech skaldowie nigdy o nim nie zapomną.",
        ["v_boss_0"]       = "{0} znów pada. Zwycięzcy: {1}. Saga liczy już {2} takich upadków.",
        ["v_boss_1"]       = "Wyzwanie zostaje rzucone, a {0} nie powstaje więcej. Chwała dla: {1}. To już {3} śmierć bestii na Valteren.",
        ["v_boss_2"]       = "Stal śpiewa i {0} milknie. Chwała dla: {1}.",
        ["v_boss_solo_0"]  = "Bez tarczowych braci i bez lęku: {1} mierzy się z bestią — {0} — i odchodzi zwycięsko. To {3} upadek bestii.",
        ["v_boss_solo_1"]  = "{1} nie potrzebuje drużyny: {0} pada z ręki jednego Wikinga.",

        ["v_d_pvp_0"]      = "Krew Wikinga przelana ręką Wikinga: {3} pokonuje {0} {1}. Takich rzeczy się nie zapomina.",
        ["v_d_pvp_1"]      = "{3} i {0} rozstrzygają spór {1}. Odchodzi tylko {3}.",
        ["v_d_weak_0"]     = "{0} ginie {1} z ręki groźnego przeciwnika: {2}. Skaldowie spróbują opowiedzieć to z kamienną twarzą.",
        ["v_d_weak_1"]     = "Niech zostanie zapisane, że {1} straszliwy przeciwnik — {2} — pokonuje wędrowca imieniem {0}. Valhalla śmieje się do dziś.",

        ["v_d_env3_0"]     = "{0} spada z wysoka {1} — ziemia okazuje się twardsza niż odwaga. Kruki Odyna zanotowały wysokość.",
        ["v_d_env3_1"]     = "Klify {1} są mniej godne zaufania, niż sądzi {0}. Upadek jest długi, lądowanie — ostateczne.",
        ["v_d_env4_0"]     = "{0} próbuje wypić morze {1} i przegrywa. Sieci Rán są dziś pełniejsze.",
        ["v_d_env4_1"]     = "Fale {1} zamykają się nad głową: {0}. Rán zatrzymuje to, co weźmie.",
        ["v_d_env5_0"]     = "{0} podchodzi zbyt blisko ognia {1} i staje się jego częścią.",
        ["v_d_env6_0"]     = "Mróz {1} wkrada się w kości i już z nich nie wychodzi. Zamarza: {0}.",
        ["v_d_env7_0"]     = "Trucizna robi po cichu {1} to, czego nie zdołało żadne ostrze. Odchodzi {0}.",
        ["v_d_env8_0"]     = "Wody {1} okazują się groźniejsze niż każdy wróg. Ofiara: {0}.",
        ["v_d_env9_0"]     = "{0} rozpala ogień bez otworu na dym. Dym robi resztę.",
        ["v_d_env10_0"]    = "{0} żegluje na sam skraj świata i przekonuje się, że skraj istnieje naprawdę.",
        ["v_d_env11_0"]    = "Coś ciężkiego spada {1} prosto na: {0}. Saga nie mówi co — tylko że było ciężkie.",
        ["v_d_env12_0"]    = "Własny wóz przejeżdża {0} {1}. Wóz nie okazuje skruchy.",
        ["v_d_env13_0"]    = "Las bierze odwet: drzewo ścięte z wielką wprawą przez {0} spada dokładnie na {0}.",
        ["v_d_env13_1"]    = "{0} krzyczy „Uwaga, drzewo!” o jedno uderzenie serca za późno {1}.",
        ["v_d_env14_0"]    = "{0} staje do walki z najgroźniejszym wrogiem — własną ręką — i przegrywa.",
        ["v_d_env15_0"]    = "Dach, który miał chronić, wali się {1}. Pod gruzami: {0}.",
        ["v_d_env16_0"]    = "Balista ścina {0} {1}. Ktoś ją dobrze zbudował.",
        ["v_d_env17_0"]    = "Statek zwraca się przeciw własnej załodze {1}. Rejsu nie przeżywa: {0}.",
        ["v_d_env18_0"]    = "Stalaktyt wybiera {1} swój cel: {0}. Jaskinie pamiętają, kto je niepokoi.",
        ["v_d_env19_0"]    = "Kamień z katapulty znajduje {1} swój cel: {0}.",
        ["v_d_env20_0"]    = "Ogień spada z nieba {1} i znajduje: {0}.",
        ["v_d_env21_0"]    = "{0} kąpie się we wrzącym morzu Popielnych Ziem. Raz.",
        ["v_d_env22_0"]    = "{0} wchodzi w lawę {1}. Lawa się nie cofa.",
        ["v_d_env23_0"]    = "{0} trafia do niszczarki. Nie zostaje nic do pochowania.",
        ["v_d_env24_0"]    = "Zwodzony most zamyka się {1} na: {0}.",

        ["v_d_foe_0"]      = "{0} ginie {1}. Zabójca: {2}.",
        ["v_d_foe_1"]      = "Wędrówka dobiega końca {1} — {2} pokonuje: {0}.",
        ["v_d_other_0"]    = "{0} ginie {1} w okolicznościach, których skaldowie wciąż nie potrafią wyjaśnić.",

        ["v_d_milestone"]  = "To już {0} śmierć — Walkirie witają po imieniu.",

        ["v_biome_land_0"] = "Pierwsze stopy, które stanęły {1}, należą do: {0}. Gdzie jeden ruszy, inni pójdą śladem.",
        ["v_biome_land_1"] = "{2}: żaden Wiking Valteren nie oglądał wcześniej tej krainy. Drogę wskazuje {0}.",
        ["v_biome_ocean_0"]= "Pierwsza łódź na otwartym morzu — za sterem {0}. Za horyzontem czeka Njord.",

        ["v_newcomer_0"]   = "Walkiria zstępuje nad Valteren i zostawia na brzegu nowego wędrowca: {0} — {1} dusza w tych krainach.",
        ["v_newcomer_1"]   = "Walkirie przynoszą nowego wojownika: {0}. Saga Valteren ma już {1} bohatera.",

        ["v_raid_0"]       = "Kłopoty {1}! Przychodzą po: {0}. <i>{2}</i>",
        ["v_raid_nobody_0"]= "Kłopoty {1}! <i>{2}</i>",

        ["v_god_chosen_0"] = "{0} wstępuje w krąg Wybranych {2}. Wzrok boga spoczywa na tym Wikingu.",
        ["v_god_legend_0"] = "{0} staje się Legendą {2}. Niewielu śmiertelników staje tak blisko bogów.",
        ["v_blot_end_0"]   = "Blót ku czci {1} dobiega końca: dary składa {2} Wikingów, a bóg jest zadowolony.",
        ["v_blot_failed_0"] = "Blót ku czci {1} kończy się darami wartymi {2} z {3}, których żądał bóg. {0} z rozczarowaniem odwraca wzrok.",

        ["v_guild_found_0"]  = "{0} zakłada gildię <b>[{1}] {2}</b>. Nad Valteren wznosi się nowy sztandar.",
        ["v_guild_level_0"]  = "Gildia <b>[{0}] {1}</b> rośnie w siłę i osiąga poziom {2}.",
        ["v_guild_ach_0"]    = "Gildia <b>[{0}] {1}</b> zdobywa złotą chwałę: {2}.",
        ["v_guild_banner_0"] = "{0} wbija sztandar <b>[{1}] {2}</b> i obejmuje we władanie okoliczne ziemie.",
        ["v_guild_disband_0"]= "Gildia <b>[{0}] {1}</b> przestaje istnieć. Jej sztandar zostaje opuszczony.",

        ["v_vv_saga_0"]    = "{0} zamyka rozdział sagi wioski: <i>{1}</i>.",
        ["v_vv_tales_0"]   = "{0} zna już każdą opowieść skaldów z wiosek. Niewielu pamięta tak wiele.",
        ["v_vv_tier_0"]    = "Mieszkańcy wiosek nazywają teraz {0} nowym mianem: <b>{1}</b>.",

        ["v_skald"]        = "Skald {1} ryje w kamieniu: <i>{0}</i>",
        ["v_skald_anon"]   = "Skald ryje w kamieniu: <i>{0}</i>",
    };

    /// <summary>
    /// Returns true when the key is in the chosen table or in English. Because Get falls back the
    /// same way, true means Get returns a real text and not the key echoed back. With pl false,
    /// both checks look at the English table.
    /// </summary>
    public static bool Has(bool pl, string key) => (pl ? Pl : En).ContainsKey(key) || En.ContainsKey(key);

    /// <summary>
    /// This is the unformatted lookup. Because the two-parameter signature matches exactly, Get(pl,
    /// key) with no extra arguments always binds to this overload.
    /// </summary>
    public static string Get(bool pl, string key)
    {
        // The bool parameter chooses the table directly and ignores IsPolish, so callers can
        // render a text in a language other than the current one.
        var table = pl ? Pl : En;
        // A null key makes TryGetValue throw ArgumentNullException, and nothing here catches it.
        if (table.TryGetValue(key, out var s)) return s;
        // This is the fallback to English. A Polish request for a key found only in En returns the
        // English sentence, which is better than showing nothing.
        if (En.TryGetValue(key, out s)) return s;
        // When the key is in neither table, the key itself is returned. For example, Get(false,
        // "cat_9") returns "cat_9", which makes a missing text easy to spot on screen.
        return key;
    }

    /// <summary>
    /// This overload resolves the template first with the same Pl-then-En-then-key order, and only
    /// then fills the slots.
    /// </summary>
    public static string Get(bool pl, string key, params object[] args)
    {
        // If the key is missing, t is the key itself. Formatting it with arguments simply returns
        // the key, since a key contains no slots.
        var t = Get(pl, key);
        // With no arguments the template is returned exactly as stored, slots included. For
        // example, Get(false, "msg_new") with an empty array yields "Saga: {0}". A call that
        // passes one null as the params array also lands here.
        if (args == null || args.Length == 0) return t;
        // string.Format throws FormatException when a template refers to a slot at or beyond the
        // number of arguments. For example, v_boss_1 uses {3}, so it needs four arguments; given
        // three, the catch returns the raw template and the caller does not crash. Arguments are
        // formatted under the current culture, because no format provider is passed. A null
        // argument fills its slot with an empty string.
        try { return string.Format(t, args); } catch { return t; }
    }

    // Shorthands against the current global language.
    public static string T(string key) => Get(IsPolish, key);
    /// <summary>
    /// Both shorthands read IsPolish on each call, so callers never hold on to a language choice.
    /// This overload forwards the arguments unchanged to the formatting Get, and all of its
    /// fallback and error rules apply.
    /// </summary>
    public static string T(string key, params object[] args) => Get(IsPolish, key, args);
}
