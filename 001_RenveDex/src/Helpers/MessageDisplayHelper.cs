/*
 * Turns chat and text messages into a flat list of IMessageNode objects and renders that list into
 * a WPF RichTextBox. ParseMessage builds the list in a fixed order: first an attachment node, then
 * either a single code node or the message text split around mentions. After that, hyperlink
 * detection and then emoji detection each replace NormalTextNodes with ChildTreeNodes holding text
 * and special nodes. The node constructors create no WPF elements, so parsing can run on a
 * background task; each node's AddToInlines, called through DisplayMessage, creates the Runs,
 * Hyperlinks, TextBlocks and images and reads static search and first-mention state on
 * ConversationRichTextBox. The string-based Detect overloads return ParsedText descriptions
 * instead of nodes.
 */
using RenveDex.Controls;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.ViewModels;
using HtmlAgilityPack;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Holds only static members and nested node types; the shared state read while rendering lives
    /// on ConversationRichTextBox, not here.
    /// </summary>
    public static class MessageDisplayHelper
    {
        /// <summary>
        /// Parses a ChatRoomMessage
        /// </summary>
        /// <param name="message">ChatRoomMessage to parse</param>
        /// <returns>A list of nodes</returns>
        public static List<IMessageNode> ParseChatRoomMessage(ChatRoomMessage message)
        {
            // Builds the nodes on the calling thread; they still need DisplayMessage or
            // AddToInlines on the UI thread to become visible.
            return ParseMessage(message);
        }

        /// <summary>
        /// Parses a ChatRoomMessage asynchroniously
        /// </summary>
        /// <param name="message">ChatRoomMessage to parse</param>
        /// <returns>A list of loaded nodes</returns>
        public static Task<List<IMessageNode>> ParseChatRoomMessageAsync(ChatRoomMessage message)
        {
            // Task.Factory.StartNew queues the parse on the current task scheduler, which is the
            // thread pool unless this is called from inside a task running on another scheduler.
            // The resulting nodes must still be rendered on the UI thread, because AddToInlines
            // creates WPF elements.
            return Task.Factory.StartNew(() =>
            {
                return ParseMessage(message);
            });
        }

        /// <summary>
        /// Parses a TextMessage
        /// </summary>
        /// <param name="message"></param>
        /// <returns>A list of nodes</returns>
        public static List<IMessageNode> ParseTextMessage(TextMessage message)
        {
            // Same path as ParseChatRoomMessage, but TextMessage content never goes through
            // mention detection.
            return ParseMessage(message);
        }

        /// <summary>
        /// Parses a TextMessage asynchroniously
        /// </summary>
        /// <param name="message"></param>
        /// <returns>A list of nodes</returns>
        public static Task<List<IMessageNode>> ParseTextMessageAsync(TextMessage message)
        {
            // Background variant of ParseTextMessage, with the same scheduling as
            // ParseChatRoomMessageAsync.
            return Task.Factory.StartNew(() =>
            {
                return ParseMessage(message);
            });
        }

        /// <summary>
        /// Names accepted inside :name: tokens by EmojiNode.Detect. A name found here becomes an
        /// EmojiNode whose image is loaded from Images/Emoticons/&lt;name&gt;.png, while any other
        /// :word: stays plain text. Lookups use the default ordinal comparer, so :Smile: does not
        /// match smile. Entries are the exact text between the colons, including signs such as the
        /// leading + in +1.
        /// </summary>
        private static readonly HashSet<string> emoticons = new HashSet<string>
        {
            "+1", "-1", "100", "1234", "8ball", "a", "ab", "abc", "abcd", "accept", "aerial_tramway",
            "airplane", "alarm_clock", "alien", "ambulance", "anchor", "angel", "anger", "angry",
            "anguished", "ant", "apple", "aquarius", "aries", "arrows_clockwise", "arrows_counterclockwise",
            "arrow_backward", "arrow_double_down", "arrow_double_up", "arrow_down", "arrow_down_small",
            "arrow_forward", "arrow_heading_down", "arrow_heading_up", "arrow_left", "arrow_lower_left",
            "arrow_lower_right", "arrow_right", "arrow_right_hook", "arrow_up", "arrow_upper_left",
            "arrow_upper_right", "arrow_up_down", "arrow_up_small", "art", "articulated_lorry", "astonished",
            "atm", "b", "baby", "baby_bottle", "baby_chick", "baby_symbol", "baggage_claim", "balloon", "ballot_box_with_check",
            "bamboo", "banana", "bangbang", "bank", "barber", "bar_chart", "baseball", "basketball",
            "bath", "bathtub", "battery", "bear", "bee", "beer", "beers", "beetle", "beginner", "bell", "bento", "evmevo", "bicyclist",
            "bike", "bikini", "bird", "birthday", "black_circle", "black_joker", "black_nib",
            "black_square", "black_square_button", "blossom", "blowfish", "blue_book",
            "blue_car", "blue_heart", "blush", "boar", "boat", "bomb", "book", "bookmark",
            "bookmark_tabs", "books", "boom", "boot", "bouquet", "bow", "bowling", "bowtie",
            "boy", "bread", "bride_with_veil", "bridge_at_night", "briefcase", "broken_heart", "bug",
            "bulb", "bullettrain_front", "bullettrain_side", "bus", "busstop",
            "busts_in_silhouette", "bust_in_silhouette", "cactus", "cake", "calendar",
            "calling", "camel", "camera", "cancer", "candy", "capital_abcd", "capricorn",
            "car", "card_index", "carousel_horse", "cat", "cat2", "cd", "chart", "chart_with_downwards_trend",
            "chart_with_upwards_trend", "checkered_flag", "cherries", "cherry_blossom", "chestnut",
            "chicken", "children_crossing", "chocolate_bar", "christmas_tree", "church", "cinema",
            "circus_tent", "city_sunrise", "city_sunset", "cl", "clap", "clapper", "clipboard", "clock1", "clock10",
            "clock1030", "clock11", "clock1130", "clock12", "clock1230", "clock130", "clock2", "clock230", "clock3",
            "clock330", "clock4", "clock430", "clock5", "clock530", "clock6", "clock630", "clock7", "clock730", "clock8",
            "clock830", "clock9", "clock930", "closed_book", "closed_lock_with_key", "closed_umbrella", "cloud", "clubs", "cn",
            "cocktail", "coffee", "cold_sweat", "collision", "computer", "confetti_ball", "confounded", "confused", "congratulations",
            "construction", "construction_worker", "convenience_store", "cookie", "cool", "cop", "copyright", "corn", "couple",
            "couplekiss", "couple_with_heart", "cow", "cow2", "credit_card", "crocodile", "crossed_flags", "crown", "cry", "crying_cat_face",
            "crystal_ball", "cupid", "curly_loop", "currency_exchange", "curry", "custard", "customs", "cyclone",
            "dancer", "dancers", "dango", "dart", "dash", "date", "de", "deciduous_tree", "department_store", "diamonds", "diamond_shape_with_a_dot_inside", "disappointed",
            "disappointed_relieved", "dizzy", "dizzy_face", "dog", "dog2", "dollar", "dolls", "dolphin",
            "donut", "door", "doughnut", "do_not_litter", "dragon", "dragon_face", "dress", "dromedary_camel", "droplet", "dvd",
            "e-mail", "ear", "earth_africa", "earth_americas", "earth_asia", "ear_of_rice", "egg", "eggplant", "eight",
            "eight_pointed_black_star", "eight_spoked_asterisk", "electric_plug", "elephant", Helpers.MessageDisplayHelper.EmailLinkGroup, "end", "envelope", "es", "euro", "european_castle", "european_post_office", "evergreen_tree", "exclamation",
            "expressionless", "eyeglasses", "eyes", "facepunch",
            "factory", "fallen_leaf", "family", "fast_forward", "fax", "fearful", "feelsgood", "feet", "ferris_wheel", "file_folder", "finnadie", "fire", "fireworks",
            "fire_engine", "first_quarter_moon", "first_quarter_moon_with_face", "fish", "fishing_pole_and_fish", "fish_cake",
            "fist", "five", "flags", "flashlight", "floppy_disk", "flower_playing_cards", "flushed", "foggy", "football",
            "fork_and_knife", "fountain", "four", "four_leaf_clover", "fr", "free", "fried_shrimp", "fries", "frog",
            "frowning", "fu", "fuelpump", "full_moon", "full_moon_with_face", "game_die", "gb", "gem", "gemini", "ghost",
            "gift", "gift_heart", "girl", "globe_with_meridians", "goat", "goberserk", "godmode", "golf", "grapes", "green_apple", "green_book",
            "green_heart", "grey_exclamation", "grey_question", "grimacing", "grin", "grinning",
            "guardsman", "guitar", "gun", "haircut", "hamburger", "hammer", "hamster", "hand", "handbag", "hankey",
            "hash", "hatched_chick", "hatching_chick", "headphones", "heart", "heartbeat", "heartpulse", "hearts",
            "heart_decoration", "heart_eyes", "heart_eyes_cat", "hear_no_evil",
            "heavy_check_mark", "heavy_division_sign", "heavy_dollar_sign", "heavy_exclamation_mark",
            "heavy_minus_sign", "heavy_multiplication_x", "heavy_plus_sign", "helicopter", "herb", "hibiscus", "high_brightness", "high_heel",
            "hocho", "honeybee", "honey_pot", "horse", "horse_racing", "hospital",
            "hotel", "hotsprings", "hourglass", "hourglass_flowing_sand", "house", "house_with_garden", "hurtrealbad", "hushed", "icecream",
            "ice_cream", "id", "ideograph_advantage", "imp", "inbox_tray", "incoming_envelope", "information_desk_person",
            "information_source", "innocent", "interrobang", "iphone", "it", "izakaya_lantern", "jack_o_lantern",
            "japan", "japanese_castle", "japanese_goblin", "japanese_ogre", "jeans", "joy", "joy_cat", "jp",
            "key", "keycap_ten", "kimono", "kiss", "kissing", "kissing_cat", "kissing_closed_eyes", "kissing_face",
            "kissing_heart", "kissing_smiling_eyes", "koala", "koko", "kr", "large_blue_circle",
            "large_blue_diamond", "large_orange_diamond",
            "last_quarter_moon", "last_quarter_moon_with_face", "laughing", "leaves",
            "ledger", "leftwards_arrow_with_hook", "left_luggage", "left_right_arrow", "lemon", "leo", "leopard",
            "libra", "light_rail", "link", "lips", "lipstick", "lock",
            "lock_with_ink_pen", "lollipop", "loop", "loudspeaker", "love_hotel", "love_letter", "low_brightness",
            "m", "mag", "mag_right", "mahjong", "mailbox", "mailbox_closed", "mailbox_with_mail", "mailbox_with_no_mail",
            "man", "mans_shoe", "man_with_gua_pi_mao", "man_with_turban", "maple_leaf",
            "mask", "massage", "meat_on_bone", "mega", "melon", "memo", "mens", "metal", "metro",
            "microphone", "microscope", "milky_way", "minibus", "minidisc", "mobile_phone_off", "moneybag", "money_with_wings",
            "monkey", "monkey_face", "monorail", "moon", "mortar_board", "mountain_bicyclist", "mountain_cableway", "mountain_railway", "mount_fuji", "mouse",
            "mouse2", "movie_camera", "moyai", "muscle", "mushroom", "musical_keyboard", "musical_note",
            "musical_score", "mute", "nail_care", "name_badge", "neckbeard", "necktie", "negative_squared_cross_mark",
            "neutral_face", "new", "newspaper", "new_moon", "new_moon_with_face", "ng", "nine",
            "non-potable_water", "nose", "notebook", "notebook_with_decorative_cover", "notes", "no_bell",
            "no_bicycles", "no_entry", "no_entry_sign", "no_good", "no_mobile_phones", "no_mouth",
            "no_pedestrians", "no_smoking", "nut_and_bolt", "o", "o2", "ocean", "octocat", "octopus", "oden", "office",
            "ok", "ok_hand", "ok_woman", "older_man", "older_woman", "on",
            "oncoming_automobile", "oncoming_bus", "oncoming_police_car", "oncoming_taxi", "one",
            "open_file_folder", "open_hands", "open_mouth", "ophiuchus", "orange_book",
            "outbox_tray", "ox", "pager", "page_facing_up", "page_with_curl", "palm_tree", "panda_face", "paperclip", "parking", "partly_sunny",
            "part_alternation_mark", "passport_control", "paw_prints", "peach", "pear", "pencil", "pencil2", "penguin",
            "pensive", "performing_arts", "persevere", "person_frowning", "person_with_blond_hair", "person_with_pouting_face", "phone",
            "pig", "pig2", "pig_nose", "pill", "pineapple", "pisces", "pizza", "plus1", "point_down", "point_left", "point_right",
            "point_up", "point_up_2", "police_car", "poodle", "poop", "postal_horn", "postbox", "post_office", "potable_water",
            "pouch", "poultry_leg", "pound", "pouting_cat", "pray", "princess", "punch", "purple_heart", "purse", "pushpin",
            "put_litter_in_its_place", "question", "rabbit", "rabbit2", "racehorse", "radio", "radio_button", "rage",
            "rage1", "rage2", "rage3", "rage4", "railway_car",
            "rainbow", "raised_hand", "raised_hands", "raising_hand", "ram", "ramen", "rat", "recycle", "red_car", "red_circle",
            "registered", "relaxed", "relieved", "repeat", "repeat_one", "restroom", "revolving_hearts", "rewind", "ribbon",
            "rice", "rice_ball", "rice_cracker", "rice_scene", "ring",
            "rocket", "roller_coaster", "rooster", "rose", "rotating_light",
            "round_pushpin", "rowboat", "ru", "rugby_football", "runner", "running", "running_shirt_with_sash", "sa",
            "sagittarius", "sailboat", "sake", "sandal", "santa", "satellite", "satisfied", "saxophone", "school", "school_satchel", "scissors",
            "scorpius", "scream", "scream_cat", "scroll", "seat", "secret", "seedling", "see_no_evil", "seven", "shaved_ice", "sheep",
            "shell", "ship", "shipit", "shirt", "shit", "shoe", "shower", "signal_strength", "six", "six_pointed_star",
            "ski", "skull", "sleeping", "sleepy", "slot_machine", "small_blue_diamond",
            "small_orange_diamond", "small_red_triangle", "small_red_triangle_down",
            "smile", "smiley", "smiley_cat", "smile_cat", "smiling_imp", "smirk", "smirk_cat", "smoking", "snail", "snake",
            "snowboarder", "snowflake", "snowman", "sob", "soccer", "soon", "sos", "sound", "space_invader",
            "spades", "spaghetti", "sparkler", "sparkles", "sparkling_heart", "speaker", "speak_no_evil",
            "speech_balloon", "speedboat", "squirrel", "star", "star2", "stars", "station", "statue_of_liberty", "steam_locomotive", "stew",
            "straight_ruler", "strawberry", "stuck_out_tongue", "stuck_out_tongue_closed_eyes", "stuck_out_tongue_winking_eye", "sunflower", "sunglasses", "sunny", "sunrise",
            "sunrise_over_mountains", "sun_with_face", "surfer", "sushi", "suspect", "suspension_railway", "sweat", "sweat_drops",
            "sweat_smile", "sweet_potato", "swimmer", "symbols", "syringe", "tada", "tanabata_tree", "tangerine", "taurus",
            "taxi", "tea", "telephone", "telephone_receiver", "telescope", "tennis", "tent", "thought_balloon", "three",
            "thumbsdown", "thumbsup", "ticket", "tiger", "tiger2", "tired_face", "tm", "toilet", "tokyo_tower", "tomato", "tongue",
            "top", "tophat", "tractor", "traffic_light", "train", "train2", "tram", "triangular_flag_on_post",
            "triangular_ruler", "trident", "triumph", "trolleybus",
            "trollface", "trophy", "tropical_drink", "tropical_fish", "truck", "trumpet", "tshirt", "tulip", "turtle", "tv", "twisted_rightwards_arrows",
            "two", "two_hearts", "two_men_holding_hands", "two_women_holding_hands", "u5272", "u5408",
            "u55b6", "u6307", "u6708", "u6709", "u6e80", "u7121", "u7533", "u7981", "u7a7a", "uk",
            "umbrella", "unamused", "underage", "unlock", "up", "us", "v", "vertical_traffic_light", "vhs", "vibration_mode",
            "video_camera", "video_game", "violin", "virgo", "volcano", "vs", "walking", "waning_crescent_moon", "waning_gibbous_moon",
            "warning", "watch", "watermelon", "water_buffalo", "wave", "wavy_dash", "waxing_crescent_moon",
            "waxing_gibbous_moon", "wc", "weary", "wedding", "whale", "whale2", "wheelchair", "white_check_mark",
            "white_circle", "white_flower", "white_square", "white_square_button", "wind_chime", "wine_glass", "wink", "wolf", "woman",
            "womans_clothes", "womans_hat", "womens", "worried", "wrench", "x", "yellow_heart", "yen", "yum", "zap", "zero", "zzz"
        };

        /// <summary>
        /// DarkGreyBrush resource name
        /// </summary>
        private const string DarkGreyBrushResource = "DarkGreyBrush";
        /// <summary>
        /// LightBrush resource name
        /// </summary>
        private const string LightBrushResource = "LightBrush";
        /// <summary>
        /// AccentLinkBrush resource name
        /// </summary>
        private const string AccentLinkBrushResource = "DarkerAccentBrush";
        /// <summary>
        /// EmailLink group name
        /// </summary>
        public const string EmailLinkGroup = "email";

        /// <summary>
        /// Returns a list of nodes from a message matching through Regex
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static List<IMessageNode> ParseMessage(AbstractMessage message)
        {
            // Nodes are appended in display order; the hyperlink and emoji passes later replace
            // entries in place rather than appending.
            var nodes = new List<IMessageNode>();

            // Adds the attachment link first, plus a line break when text follows, so an
            // attachment renders above the message text. It adds nothing for new messages or
            // messages without an attachment.
            AttachmentNode.Detect(nodes, message);

            //if the message is a file of any kind then it has a location
            if (message.Attachment != null && !message.Attachment.IsImage && message.Attachment.Url == null)
            {
                // A non-image attachment without a Url is shown by its local path, so only the
                // part after the last backslash is kept; for dir\sub\report.pdf the node text is
                // report.pdf. A path without backslashes is kept whole.
                var temp = message.Attachment.FileName.Split('\\');
                nodes.Add(new NormalTextNode(temp[temp.Length-1]));
            }

            // Attachment-only messages stop here, so they get no code, mention, link or emoji
            // handling.
            if (!message.IsAttachmentOnly)
            {
                // A /code message becomes a single CodeNode and skips mentions, hyperlinks and
                // emoji, so its content renders verbatim in a monospaced font.
                if (!CodeNode.Detect(nodes, message))
                {
                    // Separates the file name added above from the message text; it repeats the
                    // same condition so that the name and the break appear together.
                    if (message.Attachment != null && !message.Attachment.IsImage && message.Attachment.Url == null)
                    {
                        nodes.Add(new LineBreakNode());
                    }

                    if (message is ChatRoomMessage)
                    {
                        // Search results bypass mention detection entirely: their content can
                        // carry <em> highlight tags, which NormalTextNode renders when the box is
                        // in search mode. For other chat messages ChatRoomMentionNode.Detect is
                        // tried, and when it returns true it has already added the text and
                        // mention nodes itself.
                        var chatRoomMessage = message as ChatRoomMessage;
                        //will show the normal text in the following cases 
                        //1. its a search result since the mentions are diffrent since in search result, they contain/show and test for emphasis etc so
                        //      we will handle search result messages seperatly to display in theat way using the search <em> tags

                        if (message.IsResult || !ChatRoomMentionNode.Detect(nodes, chatRoomMessage))
                        {
                            // Reached when the message is a search result or has no mentions of
                            // any kind. The whole content then becomes one text node for the later
                            // passes to split.
                            nodes.Add(new NormalTextNode(chatRoomMessage.Content));
                        }
                    }
                    else if (message is TextMessage)
                    {
                        var text = message as TextMessage;
                        // Text messages have no mention data, so the content always goes in as one
                        // text node.
                        nodes.Add(new NormalTextNode(text.Content));
                    }

                    // Link detection depends on the signed-in user's Hyperlinks permission. With
                    // no user, or without that permission, URLs stay plain text, although emoji
                    // detection below still runs.
                    Profile user = UserManager.Instance.GetUser();
                    if (user != null && user.IsPermissionEnabled(PermissionEnum.Hyperlinks))
                    {
                        // Decides the link colour: links in the current user's own messages are
                        // drawn white, and all others use the accent brush.
                        var isCurrentSender = user.Id == message.ProfileId;
                        HyperlinkNode.Detect(nodes, isCurrentSender);
                    }

                    // Runs after hyperlink detection, so text already turned into a HyperlinkNode
                    // is no longer a NormalTextNode and cannot be split into emoji. A URL
                    // containing :word: therefore keeps its link intact.
                    EmojiNode.Detect(nodes);
                }
            }

            // The list can be empty: a new, attachment-only message whose attachment is an image
            // or has a Url yields no nodes.
            return nodes;
        }

        /// <summary>
        /// Display nodes in the richtextbox.
        /// </summary>
        /// <param name="nodes"></param>
        public static void DisplayMessage(this RichTextBox richTextBox, IList<IMessageNode> nodes)
        {
            // All nodes share one paragraph, so text, links, mentions and images flow inline in
            // order.
            var paragraph = new Paragraph();
            foreach (IMessageNode node in nodes)
            {
                // Each node appends its own inlines; ChildTreeNode forwards the call to its
                // children, so the nested result of the detection passes is flattened here.
                node.AddToInlines(paragraph.Inlines);
            }
            // The blocks are replaced rather than appended, so calling this again for the same box
            // shows only the new nodes.
            richTextBox.Document.Blocks.Clear();
            richTextBox.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Gets the ChatRoomMessage content for display in other apps
        /// replacing each mention with the display name of the mentioned profile
        /// ex. 
        /// From : 
        /// "test **test2** text!!!!!"     (with test2 mentioned by offset and length)
        /// To :
        /// "test test2 text!!!!!"
        /// </summary>
        /// <param name="roomMessage"></param>
        /// <returns></returns>
        public static string GetMentionFormattedMessage(ChatRoomMessage roomMessage)
        {
            // Null input yields an empty string instead of throwing.
            if(roomMessage == null)
            {
                return String.Empty;
            }

            var roomMentions = roomMessage.ChatRoomMentions;
            // Without mentions the raw content is returned unchanged, including a null Content.
            if(roomMentions == null || roomMentions.Count < 1)
            {
                return roomMessage.Content; 
            }

            StringBuilder stringBuilder = new StringBuilder();
            int prevOffset = 0;
            string tempText = String.Empty;
            // Expects the mentions sorted by ascending Offset and not overlapping; a mention whose
            // Offset is before prevOffset would make Substring throw ArgumentOutOfRangeException.
            // Example: content "hi @bob!" with one mention at offset 3, length 4 and display name
            // Bob gives "hi " + "Bob" + "!" = "hi Bob!".
            for(int mentionIndex = 0; mentionIndex < roomMentions.Count; mentionIndex++)
            {
                ChatRoomMention roomMention = roomMentions[mentionIndex];
                tempText = roomMessage.Content.Substring(prevOffset, roomMention.Offset - prevOffset);
                if(!String.IsNullOrEmpty(tempText))
                {
                    stringBuilder.Append(tempText);
                }

                // A mention without a profile is dropped from the output, leaving no name in its
                // place.
                if(roomMention.Profile != null)
                {
                    stringBuilder.Append(roomMention.Profile.DisplayName);
                }

                // Skips the mention's original characters, so the display name fully replaces
                // them.
                prevOffset = roomMention.Offset + roomMention.Length;
            }

            // Appends the text after the last mention. An offset equal to the content length
            // appends nothing, and an offset plus length past the end of Content throws here.
            stringBuilder.Append(roomMessage.Content.Substring(prevOffset));

            return stringBuilder.ToString();
        }

        /// <summary>
        /// A message node that will have plain text 
        /// </summary>
        public class NormalTextNode : IMessageNode
        {
            /// <summary>
            /// Create a node using specified text.
            /// </summary>
            /// <param name="text"></param>
            public NormalTextNode(string text)
            {
                // Text may be null; the detection passes skip text nodes whose Text is null.
                Text = text;
            }

            /// <summary>
            /// Adds this inline to an inline collection
            /// </summary>
            /// <param name="inlines"></param>
            public void AddToInlines(InlineCollection inlines)
            {
                // Any plain text resets the shared first-mention flag, so a mention that follows
                // text does not get the zero left padding that ChatRoomMentionNode gives to a
                // leading mention.
                if (ConversationRichTextBox.conversationRichTextBox != null &&  ConversationRichTextBox.conversationRichTextBox.IsFirstMention)
                {
                    ConversationRichTextBox.conversationRichTextBox.IsFirstMention = false;
                }

                // In search mode, text of a search-result message is parsed as HTML. Each
                // top-level <em> element becomes a yellow-backed TextBlock, and every other
                // top-level node is added as its inner text, so the markup itself never shows. An
                // <em> nested inside another element is only flattened to its text, without
                // highlighting.
                if (ConversationRichTextBox.IsSearching && ConversationRichTextBox.CurrentMessage != null && ConversationRichTextBox.CurrentMessage.IsResult)
                {
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(Text);
                    foreach (HtmlNode node in doc.DocumentNode.ChildNodes)
                    {
                        if (node.NodeType == HtmlNodeType.Element && node.OriginalName == "em")
                        {
                            // Adding a UIElement makes the inline collection wrap it in an
                            // InlineUIContainer; TextWrapping lets a long highlighted phrase wrap
                            // inside it.
                            inlines.Add(new TextBlock { Text = node.InnerText, TextWrapping = TextWrapping.Wrap, Background = Brushes.Yellow });
                        }
                        else
                        {
                            inlines.Add(node.InnerText);
                        }
                    }
                }
                else
                {
                    // Outside search results the text is added as a plain Run with no HTML
                    // parsing, so literal angle brackets stay visible.
                    inlines.Add(Text);
                }
            }

            /// <summary>
            /// Gets the text to be added
            /// </summary>
            public string Text
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Node to add a line break
        /// </summary>
        public class LineBreakNode : IMessageNode
        {
            /// <summary>
            /// Adds a line break to the inline collection
            /// </summary>
            /// <param name="inlines"></param>
            public void AddToInlines(InlineCollection inlines)
            {
                // Used between an attachment link or file name and the message text.
                inlines.Add(new LineBreak());
            }
        }

        /// <summary>
        /// Creates hyperlinks for different uris
        /// </summary>
        public class HyperlinkNode : IMessageNode
        {
            /// <summary>
            /// Chooses white link text for the current user's own messages and the accent brush
            /// otherwise.
            /// </summary>
            private bool _iscurrentSender;
            /// <summary>
            /// Parsed form of the matched text, kept so that AddToInlines can split search-result
            /// links at their &lt;em&gt; tags.
            /// </summary>
            private HtmlDocument doc;

            /// <summary>
            /// HyperLink regex for email, standard url with http or https, standrd url with file, url without protocol. 
            /// </summary>
            public static readonly Regex HyperlinkRegex = new Regex(string.Format("{0}|{1}|{2}",
                @"(?<url>(?:(?:(?:ht|f)tp(?:s?)|file)\://)\w+\S+)", // url with http:// https:// ftp:// file//
                @"(?<email>(?:mailto:)?\w+(?:[\-+.']\w+)*@\w+(?:[-.]\w+)*\.\w+(?:\.\w+)*)", // email
                @"(?<url>(?:(?:[wW]{3}.[a-zA-Z].)?[\w-]+(?:\.\w+)*\.(?:com|net|edu|org))(?::[0-9]+)?(?:/(?:$|[a-zA-Z0-9\.\,\;\?\'\\\+&amp;%\$#\=~_\-:]+))*)" // url without protocol
                , RegexOptions.Compiled));

            /// <summary>
            /// To handle the issue for special characters in server regex
            /// </summary>
            public static readonly Regex HyperlinkRegexForSearch = new Regex(string.Format("{0}|{1}|{2}|{3}",
                @"(?<url>(?:(?:(?:ht|f)tp(?:s?)|file)\://)\w+\S+)", // url with http:// https:// ftp:// file//
                @"(?<email>(?:mailto:)?\w+(?:[\-+.']\w+)*@\w+(?:[-.]\w+)*\.\w+(?:\.\w+)*)", // email
                @"(?<url>(?:(?:(?:ht|f)tp(?:s?)|file)\://)<em>\w+\S+)", // url with http:// https:// ftp:// file// with tag em
                @"(?<url>(?:(?:[wW]{3}.[a-zA-Z].)?[\w-]+(?:\.\w+)*\.(?:com|net|edu|org))(?::[0-9]+)?(?:/(?:$|[a-zA-Z0-9\.\,\;\?\'\\\+&amp;%\$#\=~_\-:]+))*)" // url without protocol
                , RegexOptions.Compiled));

            /// <summary>
            /// Matches an explicit http, https, ftp, ftps or file scheme, then a word character,
            /// then everything up to the next whitespace, so trailing punctuation such as a full
            /// stop stays inside the link. The same pattern is the first alternative of both
            /// hyperlink regexes.
            /// </summary>
            private const string _hyperlinkUrlWithHttp = @"(?<url>(?:(?:(?:ht|f)tp(?:s?)|file)\://)\w+\S+)";
            private const string _hyperlinkUrlEmail = @"(?<email>(?:mailto:)?\w+(?:[\-+.']\w+)*@\w+(?:[-.]\w+)*\.\w+(?:\.\w+)*)";
            private const string _hyperlinkUrlWithoutHttp = @"(?<url>(?:(?:[wW]{3}.[a-zA-Z].)?[\w-]+(?:\.\w+)*\.(?:com|net|edu|org))(?::[0-9]+)?(?:/(?:$|[a-zA-Z0-9\.\,\;\?\'\\\+&amp;%\$#\=~_\-:]+))*)";
            private const string _hyperlinkUrlWithTagEm = @"(?<url>(?:(?:(?:ht|f)tp(?:s?)|file)\://)<em>\w+\S+)";

            /// <summary>
            /// Creates the node using a specified url
            /// </summary>
            /// <param name="url"></param>
            /// <param name="iscurrentSender"></param>
            /// <param name="isEmail"></param>
            public HyperlinkNode(string url, bool iscurrentSender, bool isEmail = false)
            {
                _iscurrentSender = iscurrentSender;
                // The matched text is parsed as HTML, and its InnerText, with any <em> tags
                // removed, becomes the Uri, while Text keeps the raw match. GenerateUri can throw
                // UriFormatException here; HyperlinkNode.Detect catches it and leaves that match
                // as text.
                doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(url);
                Uri = GenerateUri((doc.DocumentNode.InnerText), isEmail);
                this.Text = url;
            }

            /// <summary>
            /// Adds the hyperlink to an inline collection
            /// </summary>
            public void AddToInlines(InlineCollection inlines)
            {
                // For search results, one Hyperlink is created per top-level HTML node, all
                // sharing the same Uri and tooltip. A highlighted <em> part can then get its own
                // yellow background while the whole still opens one target.
                if (ConversationRichTextBox.IsSearching && ConversationRichTextBox.CurrentMessage != null && ConversationRichTextBox.CurrentMessage.IsResult)
                {
                    foreach (HtmlNode node in doc.DocumentNode.ChildNodes)
                    {
                        // node.InnerText gives this segment's visible text, while the tooltip
                        // shows the whole link without tags.
                        var link = new Hyperlink(new Run(node.InnerText))
                        {
                            ToolTip = doc.DocumentNode.InnerText,
                            NavigateUri = Uri,
                        };

                        link.Foreground = _iscurrentSender ? Brushes.White : (Application.Current.Resources[AccentLinkBrushResource] as SolidColorBrush);

                        if (node.NodeType == HtmlNodeType.Element && node.OriginalName == "em")
                        {
                            link.Background = Brushes.Yellow;
                        }
                        // A Hyperlink inside a plain RichTextBox does not navigate by itself, so
                        // clicks are handled here. Only http, https, ftp and mailto targets are
                        // handed to the shell, which means file links render but do nothing when
                        // clicked; Handled stops further routing.
                        link.RequestNavigate += (sender, args) =>
                        {
                            if (IsBrowsable(Uri))
                            {
                                ProcessStartHelper.StartProcess(Uri.AbsoluteUri, "Error load browser...");
                            }
                            args.Handled = true;
                        };
                        inlines.Add(link);
                    }
                }
                else
                {
                    // Normal rendering shows the tag-free text as a single link.
                    var link = new Hyperlink(new Run(doc.DocumentNode.InnerText))
                    {
                        ToolTip = doc.DocumentNode.InnerText,
                        NavigateUri = Uri
                    };
                    link.RequestNavigate += (sender, args) =>
                    {
                        if (IsBrowsable(Uri))
                        {
                            ProcessStartHelper.StartProcess(Uri.AbsoluteUri, "Error load browser...");
                        }
                        args.Handled = true;
                    };
                    link.Foreground = _iscurrentSender ? Brushes.White : (Application.Current.Resources[AccentLinkBrushResource] as SolidColorBrush);
                    inlines.Add(link);
                }
            }

            /// <summary>
            /// Gets the uri the node should navigate to
            /// </summary>
            public Uri Uri
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the display text
            /// </summary>
            public string Text
            {
                get;
                private set;
            }

            private static bool IsBrowsable(Uri uri)
            {
                return uri != null && uri.IsAbsoluteUri &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ||
                     uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto);
            }

            private static Uri GenerateUri(string url, bool isEmail)
            {
                if(isEmail)
                {
                    if(!url.StartsWith("mailto:"))
                    {
                        url = "mailto:" + url;
                    }
                }
                else if (!url.Contains("://"))
                {
                    url = "http://" + url;
                }

                return new Uri(url);
            }

            /// <summary>
            /// Splits the normal text nodes into text and hyperlink nodes
            /// </summary>
            /// <param name="nodes"></param>
            /// <param name="isCurrentSender"></param>
            public static void Detect(IList<IMessageNode> nodes, bool isCurrentSender)
            {
                //Loop through all normal text nodes
                //(hyperlinks are always contained in NormalTextNodes at this point in the proccess) 
                //and find the hyperlinks and split the text into multiple nodes witht he hyperlink nodes
                for (var nodeIndex = 0; nodeIndex < nodes.Count; nodeIndex++)
                {
                    // Nested trees from an earlier split are searched recursively, so links inside
                    // them are found too.
                    if (nodes[nodeIndex] is ChildTreeNode)
                    {
                        var childTreeNode = nodes[nodeIndex] as ChildTreeNode;
                        Detect(childTreeNode.ChildNodes, isCurrentSender);
                        continue;
                    }

                    // Only plain text is split; mentions, attachments, code and existing links are
                    // left alone.
                    if (!(nodes[nodeIndex] is NormalTextNode))
                    {
                        continue;
                    }

                    // In search mode the text may still hold <em> tags; they stay in the match and
                    // are stripped later by the node's constructor.
                    var text = (nodes[nodeIndex] as NormalTextNode).Text;

                    if (text == null)
                    {
                        continue;
                    }

                    MatchCollection matches;
                    // Search mode uses the pattern set that also accepts <em> right after the
                    // scheme, since search content still carries its highlight tags.
                    if (!ConversationRichTextBox.IsSearching)
                    {
                        matches = HyperlinkRegex.Matches(text);
                    }
                    else
                    {
                        matches = HyperlinkRegexForSearch.Matches(text);
                    }

                    // Text without links is left as it is.
                    if (matches.Count <= 0)
                    {
                        continue;
                    }

                    // lastMatch is the index in text up to which characters have already been
                    // placed into childNodes.
                    var lastMatch = 0;
                    var childNodes = new List<IMessageNode>();

                    //Loop through each found link
                    foreach (Match match in matches)
                    {
                        try
                        {
                            // The node is built before anything is added. A match whose Uri cannot
                            // be built therefore adds nothing and leaves lastMatch in place, so
                            // its characters become part of the next prefix or the suffix and
                            // remain plain text.
                            var linkNode = new HyperlinkNode(match.Value, isCurrentSender, match.Groups[EmailLinkGroup].Success);

                            //If prefix
                            if (match.Index != 0 && match.Index != lastMatch)
                            {
                                var prefix = text.Substring(lastMatch, match.Index - lastMatch);
                                childNodes.Add(new NormalTextNode(prefix));
                                lastMatch += prefix.Length;
                            }

                            //Add hyperlink node
                            childNodes.Add(linkNode);
                            // Advances past the link itself.
                            lastMatch += match.Length;
                        }
                        catch (UriFormatException)
                        {
                            //Skip to the next match
                            continue;
                        }
                    }

                    //If suffix
                    if (lastMatch < text.Length)
                    {
                        // Text after the last link, or after a trailing match that failed to
                        // become a Uri, stays a text node.
                        var suffix = text.Substring(lastMatch);
                        childNodes.Add(new NormalTextNode(suffix));
                    }

                    // A single child replaces the text node directly; otherwise a ChildTreeNode
                    // takes its slot. Either way the outer list keeps its length and indices, so
                    // the loop continues at nodeIndex + 1.
                    nodes[nodeIndex] = childNodes.Count == 1 ? childNodes.Single() : new ChildTreeNode(childNodes);
                }
            }

            /// <summary>
            /// Detects the hyperlinks in the supplied string
            /// </summary>
            /// <param name="content"></param>
            /// <param name="matches"></param>
            public static void Detect(string content, out IList<ParsedText> matches)
            {
                // String-based variant for callers that format text themselves: it returns one
                // ParsedText per match with its value and start index and creates no nodes. Search
                // mode is not considered here; only HyperlinkRegex is used.
                matches = new List<ParsedText>();
                var reg = HyperlinkRegex.Matches(content);
                foreach (Match m in reg)
                {
                    matches.Add(GetFormattedText(m));
                }
            }

            /// <summary>
            /// Gets the link formatted text from the match 
            /// </summary>
            /// <param name="match"></param>
            private static ParsedText GetFormattedText(Match match)
            {
                string displayNameText = null;
                string groupType = null;
                // GetGroupNames lists the numbered group 0 before the named url and email groups,
                // so scanning from the end finds the named group that matched. Group 0 always
                // succeeds and is only the fallback.
                var groupNames = HyperlinkRegex.GetGroupNames();

                for (var i = groupNames.Count() - 1; i > -1; i--)
                {
                    if (match.Groups[groupNames[i]].Success)
                    {
                        groupType = groupNames[i];
                        break;
                    }
                }

                // The display name is left null for links; FormatType.Link marks the entry's kind
                // for the caller.
                return new ParsedText(match.Value, match.Index, FormatType.Link, groupType, displayNameText);
            }

            /// <summary>
            /// Navigates to the specified url using the users default browser
            /// </summary>
            /// <param name="urlText"></param>
            /// <param name="isEmailLink"></param>
            public static void NavigateToUrl(string urlText, bool isEmailLink = false)
            {
                // Null or empty input is ignored.
                if (string.IsNullOrEmpty(urlText))
                {
                    return;
                }

                Profile user = UserManager.Instance.GetUser();
                // Same Hyperlinks permission check as ParseMessage; without the permission the
                // call does nothing.
                if (user != null && user.IsPermissionEnabled(PermissionEnum.Hyperlinks))
                {
                    Uri uri;
                    try
                    {
                        uri = GenerateUri(urlText, isEmailLink);
                    }
                    catch (UriFormatException e)
                    {
                        // Malformed text is logged and dropped instead of being thrown to the
                        // caller.
                        LogManager.Instance.LogError(urlText, " is not a valid uri, ", e.Message);
                        return;
                    }
                    if (IsBrowsable(uri))
                    {
                        // Only the schemes accepted by IsBrowsable are opened, as with clicked
                        // links.
                        ProcessStartHelper.StartProcess(uri.AbsoluteUri, "Error load browser...");
                    }
                }
            }
        }

        /// <summary>
        /// Creates formatted mentions for chat room messages
        /// </summary>
        public class ChatRoomMentionNode : IMessageNode
        {
            /// <summary>
            /// Group labels set on mention ParsedText entries: all and present for the broadcast
            /// mentions, current for a mention of the signed-in user, and other for everyone else.
            /// </summary>
            private const string AllGroup = "all";
            private const string PresentGroup = "present";
            private const string CurrentGroup = "current";
            private const string OtherGroup = "other";
            /// <summary>
            /// True when the signed-in user wrote the message; ordinary mentions in one's own
            /// message then get light text.
            /// </summary>
            private bool iscurrentSender;

            /// <summary>
            /// Creates a ChatRoomMentionNode from a ChatRoomMention instance and its ChatRoomMessage
            /// </summary>
            /// <param name="mention"></param>
            /// <param name="msg"></param>
            public ChatRoomMentionNode(ChatRoomMention mention, ChatRoomMessage msg)
            {
                Mention = mention;
                Message = msg;
                Profile user = UserManager.Instance.GetUser();
                // Evaluated once, when the node is created, from the user signed in at that
                // moment.
                this.iscurrentSender = (user != null && user.Id == msg.ProfileId) ? true : false;
            }

            public void AddToInlines(InlineCollection inlines)
            {
                // Shows the profile's full name rather than the raw characters from the content,
                // and carries the mentioned profile in Tag.
                var textblock = new TextBlock()
                {
                    Text = Mention.Profile.FullName,
                    FontWeight = FontWeights.SemiBold,
                    TextWrapping = TextWrapping.Wrap,
                    Tag = Mention.Profile
                };

                textblock.Padding = new Thickness(3, 1, 3, 1);
                textblock.Margin = new Thickness(0, -1, 0, 0);
                // The font size is bound to UIHelper.Instance.MessageFontSize rather than fixed,
                // so mention text uses the shared message font size setting.
                Binding binding = new Binding();
                binding.Path = new PropertyPath("MessageFontSize");
                binding.Source = UIHelper.Instance;
                BindingOperations.SetBinding(textblock, TextBlock.FontSizeProperty, binding);
                textblock.FontFamily = new FontFamily("Amazon Ember");
                textblock.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);

                // Brush keys are resolved in the application resources at render time; a missing
                // key or a different brush type gives null through the as cast.
                var backgroundBrush = (Application.Current.Resources[DarkGreyBrushResource] as SolidColorBrush);
                var textBrush = (Application.Current.Resources[LightBrushResource] as SolidColorBrush);

                // Mentions of the current user and the all or present broadcasts are drawn as dark
                // grey chips with light text. Other mentions get no background, and their text
                // colour depends on whether the viewer sent the message.
                if (Mention.Profile.IsCurrentUser ||
                    Mention.Profile.IsAllProfiles ||
                    Mention.Profile.IsAllPresents)
                {
                    textblock.Background = backgroundBrush;
                    textblock.Foreground = textBrush;
                }
                else
                {
                    // A non-chip mention rendered before any text keeps no left padding, so it
                    // lines up with the start of the line.
                    if (ConversationRichTextBox.conversationRichTextBox.IsFirstMention)
                    {
                        textblock.Padding = new Thickness(0, 1, 3, 0);
                    }
                    textblock.Background = Brushes.Transparent;
                    textblock.Foreground = iscurrentSender ? textBrush : Brushes.Black;
                }

                // Cleared after every mention, so only the first mention in the rendered content
                // gets that padding.
                ConversationRichTextBox.conversationRichTextBox.IsFirstMention = false;
                inlines.Add(textblock);
            }

            /// <summary>
            /// Gets the ChatRoomMention this node represents
            /// </summary>
            public ChatRoomMention Mention
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the ChatRoomMessage this node is part of 
            /// </summary>
            public ChatRoomMessage Message
            {
                get;
                private set;
            }

            /// <summary>
            /// This is formated as a link or bold for mentions etc and this can only be handled later when Message content is formatted
            /// So this is so that in our rich text box extensions we know to process this after the content is completely formated
            /// </summary>
            public bool Parsable
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Adds text and mention nodes for the mentions of the message
            /// </summary>
            /// <param name="nodes"></param>
            /// <param name="message"></param>
            public static bool Detect(IList<IMessageNode> nodes, ChatRoomMessage message)
            {
                // Builds the text and mention nodes for the whole content in one go; when this
                // returns true, ParseMessage adds no separate text node.
                var content = message.Content;
                // A null mention list is replaced with an empty one so that the broadcast mentions
                // can still be added to it.
                var mentions = message.ChatRoomMentions ?? new List<ChatRoomMention>();

                // The all and present broadcast mentions arrive in separate lists and are merged
                // into mentions below, each given a special profile.
                var allMentions = message.AllChatRoomMentions;
                var presentMentions = message.PresentChatRoomMentions;

                // Each call uses its own list. Offsets from another message must not remove
                // mentions from this one.
                var offsets = new List<int>();

                //The offsets of the all and present mentions are recorded
                //so that their duplicates among the mentions are removed below
                if (allMentions != null && allMentions.Count != 0)
                {
                    foreach (AllChatRoomMention allchatRoomMention in allMentions)
                    {
                        // Every all mention gets the special profile selected by true, which
                        // drives its display name and chip style.
                        allchatRoomMention.Profile = Profile.GetSpecialProfiles(true);
                        mentions.Add(allchatRoomMention);
                        offsets.Add(allchatRoomMention.Offset);
                    }
                }

                if (presentMentions != null && presentMentions.Count != 0)
                {
                    foreach (PresentChatRoomMention presentchatRoomMention in presentMentions)
                    {
                        // Present mentions get the other special profile, selected by passing
                        // false.
                        presentchatRoomMention.Profile = Profile.GetSpecialProfiles(false);
                        mentions.Add(presentchatRoomMention);
                        offsets.Add(presentchatRoomMention.Offset);
                    }
                }

                if (mentions != null && mentions.Count != 0)
                {
                    // Only the first Count - offsets.Count entries, the message's own mentions,
                    // are checked, so the appended broadcast mentions are never compared with
                    // themselves. Example: [A at 0, B at 5] plus an all mention at 5 gives [A, B,
                    // All] with offsets [5]. The loop runs while i < 2; B is removed and i steps
                    // back, and the new bound of 1 ends the loop with [A, All].
                    for (var i = 0; i < mentions.Count - offsets.Count; i++)
                    {
                        if (offsets.Contains(mentions[i].Offset))
                        {
                            mentions.Remove(mentions[i]);
                            i--;
                        }
                    }

                    // Offsets are sorted ascending so that the slicing below walks the content
                    // from left to right.
                    mentions.Sort(delegate (ChatRoomMention mention1, ChatRoomMention mention2)
                    {
                        return mention1.Offset - mention2.Offset; // Sort by offset
                    });

                    //Account for text prior to first link
                    var suffixOffset = 0;
                    // suffixOffset is where the previous mention ended. Example: "hey @ann and
                    // @bob" with mentions at 4 and 13, each of length 4, gives the text "hey ", a
                    // mention, the text " and ", a mention, and no suffix, because 17 equals the
                    // content length.
                    for (var i = 0; i < mentions.Count; i++)
                    {
                        //text between the previous mention and this one
                        if (mentions[i].Offset > 0)
                        {
                            var offsetDifference = mentions[i].Offset - suffixOffset;
                            if (offsetDifference > 0)
                            {
                                // There is no text node before a mention at offset 0, and a
                                // mention starting exactly where the previous one ended adds no
                                // empty node. Overlapping mentions give a negative difference and
                                // add nothing either.
                                nodes.Add(new NormalTextNode(content.Substring(suffixOffset, offsetDifference)));
                            }
                        }

                        //mention it self
                        nodes.Add(new ChatRoomMentionNode(mentions[i], message));
                        // Advances past the mention's characters in the content.
                        suffixOffset = mentions[i].Offset + mentions[i].Length;
                    }

                    if (suffixOffset < content.Length)
                    {
                        // Remaining text after the last mention.
                        nodes.Add(new NormalTextNode(content.Substring(suffixOffset)));
                    }
                    // True whenever there is at least one mention of any kind, even if the content
                    // has no text around it.
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Detects matches from a ChatRoomMessage passed to the paremeter
            /// </summary>
            /// <param name="message"></param>
            /// <param name="matches"></param>
            /// <returns></returns>
            public static void Detect(ChatRoomMessage message, out IList<ParsedText> matches)
            {
                // Returns one ParsedText per mention, labelled all, present, current or other, for
                // callers that format content themselves. Entries are grouped by kind rather than
                // sorted by offset, and mentions sharing an offset are not removed here.
                matches = new List<ParsedText>();
                var roomMentions = message.ChatRoomMentions;

                var allMentions = message.AllChatRoomMentions;
                var presentMentions = message.PresentChatRoomMentions;

                Profile profile = null;
                string groupType = null;

                if (allMentions != null && allMentions.Count != 0)
                {
                    profile = Profile.GetSpecialProfiles(true);
                    groupType = AllGroup;

                    foreach (AllChatRoomMention allchatRoomMention in allMentions)
                    {
                        // The text is the special profile's full name rather than the characters
                        // at the offset; offset and length locate the part of the content it
                        // replaces.
                        matches.Add(new ParsedText(profile.FullName, allchatRoomMention.Offset, allchatRoomMention.Length, FormatType.Mention, groupType, null));
                    }
                }

                if (presentMentions != null && presentMentions.Count != 0)
                {
                    profile = Profile.GetSpecialProfiles(false);
                    groupType = PresentGroup;

                    foreach (PresentChatRoomMention presentchatRoomMention in presentMentions)
                    {
                        matches.Add(new ParsedText(profile.FullName, presentchatRoomMention.Offset, presentchatRoomMention.Length, FormatType.Mention, groupType, null));
                    }
                }

                if (roomMentions != null && roomMentions.Count != 0)
                {
                    foreach (ChatRoomMention mention in roomMentions)
                    {
                        // Regular mentions are split between the current user and everyone else,
                        // so they can be styled like the chips in ChatRoomMentionNode.
                        groupType = mention.Profile.IsCurrentUser ? CurrentGroup : OtherGroup;
                        matches.Add(new ParsedText(mention.Profile.FullName, mention.Offset, mention.Length, FormatType.Mention, groupType, null));
                    }
                }
            }

            /// <summary>
            /// Detects matches from a list of ChatRoomMentions passed to the paremeter
            /// </summary>
            /// <param name="roomMentions"></param>
            /// <param name="matches"></param>
            /// <returns></returns>
            public static void Detect(IList roomMentions, out IList<ParsedText> matches)
            {
                matches = new List<ParsedText>();
                string groupType = null;
                // The cast only succeeds for a List<ChatRoomMention>; any other IList, including
                // null, produces an empty result.
                var chatRoomMentions = roomMentions as List<ChatRoomMention>;

                if (chatRoomMentions != null && chatRoomMentions.Count != 0)
                {
                    foreach (ChatRoomMention mention in chatRoomMentions)
                    {
                        Profile profile = mention.Profile;

                        // Here the broadcast profiles share the current label, matching the chip
                        // style that ChatRoomMentionNode.AddToInlines gives them.
                        groupType = profile.IsCurrentUser || profile.IsAllPresents || profile.IsAllProfiles ? CurrentGroup : OtherGroup;
                        matches.Add(new ParsedText(mention.Profile.FullName, mention.Offset, mention.Length, FormatType.Mention, groupType, null));
                    }
                }
            }

        }

        /// <summary>
        /// Handles displaying attachments
        /// </summary>
        public class AttachmentNode : IMessageNode
        {
            /// <summary>
            /// Fixed at creation from the message's sender; picks white or accent link text in
            /// AddToInlines.
            /// </summary>
            private bool _iscurrentSender;

            /// <summary>
            /// Creates an attamchment node from an attachment
            /// </summary>
            /// <param name="attachment"></param>
            /// <param name="isCurrentSender"></param>
            public AttachmentNode(Attachment attachment, bool isCurrentSender)
            {
                _iscurrentSender = isCurrentSender;
                Attachment = attachment;
            }

            /// <summary>
            /// Adds the attachment link to the inlines collection
            /// </summary>
            /// <param name="inlines"></param>
            public void AddToInlines(InlineCollection inlines)
            {
                // With no signed-in user the link is still shown; only a user whose Attachments
                // permission is off sees the bare file name.
                Profile user = UserManager.Instance.GetUser();

                if (user != null && !user.IsPermissionEnabled(PermissionEnum.Attachments))
                {
                    inlines.Add(Attachment.FileName);
                }
                else
                {
                    Uri uri;
                    // The link target is the configured relay URL with the attachment's Url
                    // appended. If that string is not an absolute URI, nothing at all is added for
                    // the attachment.
                    if (Uri.TryCreate(ConfigManager.AppSettings.relay_url + Attachment.Url, UriKind.Absolute, out uri))
                    {
                        var hyperlink = new Hyperlink(new Run(Attachment.FileName)) { NavigateUri = uri };

                        //On link clicked/navigation occured
                        hyperlink.RequestNavigate += (sender, args) =>
                        {
                            // Clicking never navigates to the URI directly. Image content types
                            // open the image viewer window, and everything else opens the
                            // save-attachment window, both through WindowManager. The check
                            // ignores case, so IMAGE/PNG counts as an image.
                            if (Attachment.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                            {
                                var fileViewerViewModel = new WindowsImageViewerViewModel(Attachment);
                                WindowManager.Instance.ShowWindow(typeof(WindowsImageViewerViewModel), fileViewerViewModel);
                            }
                            else
                            {
                                var itemViewModel = new SaveAttachmentViewModel(Attachment);
                                WindowManager.Instance.ShowWindow(typeof(SaveAttachmentViewModel), itemViewModel);
                            }

                            // Marks the event handled so the click is not routed further.
                            args.Handled = true;
                        };

                        hyperlink.Foreground = _iscurrentSender ? Brushes.White : (Application.Current.Resources[AccentLinkBrushResource] as SolidColorBrush);
                        inlines.Add(hyperlink);
                    }
                }
            }

            /// <summary>
            /// Overload that colours the link by the given message's sender: white for the
            /// signed-in user's own message, blue otherwise, and the default colour when no message
            /// is passed. Calls through IMessageNode with a single argument, as in DisplayMessage,
            /// resolve to the other overload.
            /// </summary>
            public void AddToInlines(InlineCollection inlines, AbstractMessage abstractMessage = null)
            {
                Profile user = UserManager.Instance.GetUser();

                // Same permission rule as the other overload: without a signed-in user the link is
                // still built.
                if (user != null && !user.IsPermissionEnabled(PermissionEnum.Attachments))
                {
                    inlines.Add(Attachment.FileName);
                }
                else
                {
                    Uri uri;
                    if (Uri.TryCreate(ConfigManager.AppSettings.relay_url + Attachment.Url, UriKind.Absolute, out uri))
                    {
                        var hyperlink = new Hyperlink(new Run(Attachment.FileName)) { NavigateUri = uri };

                        if (abstractMessage != null)
                        {
                            if (user != null && abstractMessage.ProfileId == user.Id)
                            {
                                hyperlink.Foreground = Brushes.White;
                            }
                            else
                            {
                                hyperlink.Foreground = Brushes.Blue;
                            }
                        }

                        //On link clicked/navigation occured
                        hyperlink.RequestNavigate += (sender, args) =>
                        {
                            // Same click behaviour as the other overload.
                            if (Attachment.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                            {
                                var fileViewerViewModel = new WindowsImageViewerViewModel(Attachment);
                                WindowManager.Instance.ShowWindow(typeof(WindowsImageViewerViewModel), fileViewerViewModel);
                            }
                            else
                            {
                                var itemViewModel = new SaveAttachmentViewModel(Attachment);
                                WindowManager.Instance.ShowWindow(typeof(SaveAttachmentViewModel), itemViewModel);
                            }

                            args.Handled = true;
                        };

                        inlines.Add(hyperlink);
                    }
                }
            }

            /// <summary>
            /// Gets the attachment metadata
            /// </summary>
            public Attachment Attachment
            {
                get;
                private set;
            }


            /// <summary>
            /// Searches for attachment metadata on the message instance and adds
            /// an AttachmentNode to the nodes collection for each one found.
            /// </summary>
            /// <param name="nodes"></param>
            /// <param name="message"></param>
            public static bool Detect(IList<IMessageNode> nodes, AbstractMessage message)
            {
                // New messages get no attachment node; for them ParseMessage may still add the
                // file name as text.
                if (!message.IsNew && message.Attachment != null)
                {
                    Profile user = UserManager.Instance.GetUser();

                    var isCurrentUser = user != null && user.Id == message.ProfileId;

                    // The sender flag fixes this node's link colour.
                    nodes.Add(new AttachmentNode(message.Attachment, isCurrentUser));
                    // The line break is only added when text follows, so the attachment and the
                    // text sit on separate lines.
                    if (!message.IsAttachmentOnly && !string.IsNullOrEmpty(message.Content))
                    {
                        nodes.Add(new LineBreakNode());
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Handles displaying emojis
        /// </summary>
        public class EmojiNode : IMessageNode
        {
            private const char Colon = ':';
            private const string ColonText = ":";
            /// <summary>
            /// A :name: token not touching a letter or digit on either side, with an optional
            /// leading + or -; :+1: and :smile: match, but abc:smile: does not.
            /// </summary>
            public static readonly Regex EmoticonsWithColonRegex = new Regex(@"(?<![A-Za-z0-9]):([\-\+]?\w+):(?![A-Za-z0-9])", RegexOptions.Compiled);
            /// <summary>
            /// Classic text emoticons, each in a group named after the image it maps to. A match
            /// must start the text or follow whitespace and must not be followed by a word
            /// character. Example: "ok :-)" yields the blush group, while "a:-)" and ":-)x" give
            /// nothing.
            /// </summary>
            public static readonly Regex OtherEmoticonsRegex = new Regex(@"(?<!\S)(?:(?<dancer>\\o/|\\:D/|\\:d/)|(?<smiley>:D|:=D|:-D|:d|:=d|:-d)|(?<blush>:\)|:-\)|:=\))|(?<wink>;\)|;=\)|;-\))|(?<stuck_out_tongue>:P|:=P|:-P|:p|:=p|:-p)|(?<neutral_face>:\||:=\||:-\|)|(?<sweat>\(:\|)|(?<kissing_heart>:\*|:=\*|:-\*)|(?<disappointed>:\(|:=\(|:-\()|(?<rage>:@|:=@|:-@|x\(|x-\(|x=\(|X\(|X-\(|X=\(|>:\))|(?<confused>:S|:-S|:=S|:s|:=s|:-s)|(?<open_mouth>:o|:=o|:-o|:O|:=O|:-O)|(?<sleeping>\|\)|\|=\)|\|-\))|(?<grimacing>:\#|:-\#|:=\#)|(?<heart><3)|(?<sunglasses>8\)|8=\)|8-\)|B\)|B=\)|B-\))|(?<cry>;\(|;-\(|;=\())(?!\w)", RegexOptions.Compiled);

            /// <summary>
            /// emoji is the matched text; name is the image file name without its extension.
            /// </summary>
            public EmojiNode(string emoji, string name)
            {
                this.Emoji = emoji;
                this.Name = name;
            }
            public void AddToInlines(InlineCollection inlines)
            {
                // The image comes from an embedded pack resource named after Name, and the
                // original text is kept as the tooltip and Tag. The BitmapImage is created here,
                // at render time, and not in the constructor.
                inlines.Add(new InlineUIContainer(new Image()
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/RenveDex;component/Images/Emoticons/" + Name + ".png")),
                    Stretch = Stretch.None,
                    Tag = Emoji,
                    ToolTip = Emoji,
                }) { BaselineAlignment = BaselineAlignment.Center });
            }

            public string Emoji
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            /// <summary>
            /// Detects matches in normal text nodes using the supplied regex and runs the action on them
            /// </summary>
            /// <param name="nodes"></param>
            /// <param name="regex"></param>
            /// <param name="found"></param>
            public static void DetectWithRegex(IList<IMessageNode> nodes, Regex regex, Action<Match, List<IMessageNode>> found)
            {
                //Loop through all normal text nodes
                //and find the matches and split the text into multiple nodes with the found nodes
                for (var nodeIndex = 0; nodeIndex < nodes.Count; nodeIndex++)
                {
                    // For an already split node this calls Detect rather than DetectWithRegex, so
                    // the children receive both emoji passes whichever regex the current call
                    // uses.
                    if (nodes[nodeIndex] is ChildTreeNode)
                    {
                        var childTreeNode = nodes[nodeIndex] as ChildTreeNode;
                        Detect(childTreeNode.ChildNodes);
                        continue;
                    }

                    if (!(nodes[nodeIndex] is NormalTextNode))
                    {
                        continue;
                    }

                    var text = (nodes[nodeIndex] as NormalTextNode).Text;

                    if (text == null)
                    {
                        continue;
                    }

                    //Match the regex in the text
                    MatchCollection matches = regex.Matches(text);

                    if (matches.Count <= 0)
                    {
                        continue;
                    }

                    // Same prefix and suffix splitting as HyperlinkNode.Detect, with lastMatch
                    // tracking how far the text has been copied. Example: "hi :smile: there" gives
                    // the prefix "hi " (lastMatch 3), the emoji node (lastMatch 10) and the suffix
                    // " there".
                    int lastMatch = 0;
                    var childNodes = new List<IMessageNode>();

                    //Loop through each match
                    foreach (Match match in matches)
                    {
                        //If prefix
                        if (match.Index != 0 && match.Index != lastMatch)
                        {
                            var prefix = text.Substring(lastMatch, match.Index - lastMatch);
                            childNodes.Add(new NormalTextNode(prefix));
                            lastMatch += prefix.Length;
                        }

                        //Add emoji node
                        found(match, childNodes);
                        // The callback is expected to add the node or nodes for the match, because
                        // lastMatch moves past its characters either way.
                        lastMatch += match.Length;
                    }

                    //If suffix
                    if (lastMatch < text.Length)
                    {
                        var suffix = text.Substring(lastMatch);
                        childNodes.Add(new NormalTextNode(suffix));
                    }

                    // Replaces the text node in place, as in the hyperlink pass.
                    nodes[nodeIndex] = childNodes.Count == 1 ? childNodes.Single() : new ChildTreeNode(childNodes);
                }
            }

            /// <summary>
            /// Adds emoji nodes
            /// </summary>
            /// <param name="nodes"></param>
            public static void Detect(IList<IMessageNode> nodes)
            {
                // Colon tokens are resolved first. A name outside the emoticons set, such as
                // :notanemoji:, is put back as its own text node with the colons kept.
                DetectWithRegex(nodes, EmoticonsWithColonRegex, (match, list) =>
                {
                    // Trim removes every leading and trailing colon; the regex allows only one
                    // colon on each side.
                    var emojiWithoutColon = match.Value.Trim(Colon);
                    if (emoticons.Contains(emojiWithoutColon))
                    {
                        list.Add(new EmojiNode(match.Value, emojiWithoutColon));
                    }
                    else
                    {
                        list.Add(new NormalTextNode(match.Value));
                    }
                });

                // Second pass over the remaining text nodes, including those produced by the first
                // pass.
                DetectWithRegex(nodes, OtherEmoticonsRegex, (match, list) =>
                {
                    //group 0 is whole text, so start at 1
                    for (int groupIndex = 1; groupIndex < match.Groups.Count; groupIndex++)
                    {
                        // Only one named group can succeed per match, so one EmojiNode is added,
                        // named after the image; for example ;-) gives wink.
                        if (match.Groups[groupIndex].Success)
                        {
                            list.Add(new EmojiNode(match.Value, OtherEmoticonsRegex.GroupNameFromNumber(groupIndex)));
                        }
                    }
                });
            }

            private static ParsedText GetFormattedText(Match match, IList<string> searchGroups)
            {
                string displayNameText = null;
                string groupType = null;
                // Colon-wrapped matches show their inner name and other matches show the matched
                // group name. Example: :tada: shows tada, while ;-) shows wink. For colon matches
                // the group found is the unnamed inner group 1.
                var hasColon = match.Value.StartsWith(ColonText) && match.Value.EndsWith(ColonText);

                // Scanning from the end skips group 0, which always succeeds, whenever a more
                // specific group matched.
                for (var i = searchGroups.Count - 1; i > -1; i--)
                {
                    if (match.Groups[searchGroups[i]].Success)
                    {
                        groupType = searchGroups[i];
                        break;
                    }
                }
                displayNameText = hasColon ? match.Value.Trim(Colon) : groupType;

                return new ParsedText(match.Value, match.Index, FormatType.Emoji, groupType, displayNameText);
            }

            /// <summary>
            /// Returns colon matches first and then text emoticons, not ordered by position. Unlike
            /// the node-based Detect, unknown :names: are included, because no check against the
            /// emoticons set is made.
            /// </summary>
            public static void Detect(string text, out IList<ParsedText> matches)
            {
                matches = new List<ParsedText>();

                IList<string> searchGroups = EmoticonsWithColonRegex.GetGroupNames();
                var colonReg = EmoticonsWithColonRegex.Matches(text);
                foreach (Match m in colonReg)
                {
                    matches.Add(GetFormattedText(m, searchGroups));
                }

                searchGroups = OtherEmoticonsRegex.GetGroupNames();
                var reg = OtherEmoticonsRegex.Matches(text);
                foreach (Match m in reg)
                {
                    int endOffset = m.Index + m.Value.Length;

                    // Skips a text emoticon that starts with a colon and is directly followed by
                    // another colon, since the colon pattern has already produced that match.
                    // Example: in ":o:" the text emoticon :o ends at 2 and text[2] is a colon, so
                    // it is dropped.
                    if (m.Value.StartsWith(ColonText) && text.Length > endOffset && text[endOffset] == Colon)
                    {
                        continue;
                    }
                    matches.Add(GetFormattedText(m, searchGroups));
                }
            }
        }

        /// <summary>
        /// Adds code formatting
        /// </summary>
        public class CodeNode : IMessageNode
        {
            /// <summary>
            /// Matches content whose first non-space text is /code followed by a space, in any
            /// letter case, and captures everything after it, including line breaks because of
            /// Singleline. Without Multiline, ^ anchors to the start of the whole content, so at
            /// most one match is possible.
            /// </summary>
            public static readonly Regex CodeRegex = new Regex("^ */code (.*)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

            /// <summary>
            /// Creates a code node for the specified code string
            /// </summary>
            /// <param name="code">Content of the code sequence</param>
            public CodeNode(string code)
            {
                Code = code;
            }

            public void AddToInlines(InlineCollection inlines)
            {
                // Shown as a single run in a monospaced font, with no link, mention or emoji
                // processing.
                inlines.Add(new Run(Code) { FontFamily = new FontFamily("Consolas") });
            }

            /// <summary>
            /// Gets the content of the code sequence
            /// </summary>
            public string Code
            {
                get;
                private set;
            }

            public static bool Detect(IList<IMessageNode> nodes, AbstractMessage message)
            {
                if (message.Content != null)
                {
                    MatchCollection matches = CodeRegex.Matches(message.Content);

                    if (matches.Count > 0)
                    {
                        // Group 1 holds the code after the prefix; for "  /code x = 1" the node
                        // text is "x = 1".
                        nodes.Add(new CodeNode(matches[0].Groups[1].Value));
                        // True tells ParseMessage to skip the usual text handling.
                        return true;
                    }
                }
                return false;
            }

            public static void Detect(string content, out IList<ParsedText> matches)
            {
                matches = new List<ParsedText>();
                // Uses the same regex as the node path; each ParsedText keeps the captured code,
                // the match start and the full match length including the /code prefix.
                var reg = CodeRegex.Matches(content);
                foreach (Match m in reg)
                {
                    matches.Add(GetFormattedText(m));
                }
            }

            /// <summary>
            /// Gets the code formatted text from the match 
            /// </summary>
            /// <param name="match"></param>
            private static ParsedText GetFormattedText(Match match)
            {
                if(match == null || match.Groups.Count < 1 || match.Value == null)
                {
                    return default(ParsedText);
                }

                return new ParsedText(match.Groups[1].Value, match.Index, match.Value.Length, FormatType.Code, null, null);
            }

        }

        /// <summary>
        /// Holds a tree of nodes, allows for more then one AddToInlines call per node
        /// </summary>
        public class ChildTreeNode : IMessageNode
        {
            /// <summary>
            /// The child nodes
            /// </summary>
            public readonly List<IMessageNode> ChildNodes;

            /// <summary>
            /// Creates a ChildTreeNode with the specified nodes
            /// </summary>
            /// <param name="nodes"></param>
            public ChildTreeNode(List<IMessageNode> nodes)
            {
                // The list is stored as passed, so the detection passes can recurse into
                // ChildNodes and replace its entries in place.
                ChildNodes = nodes;
            }

            public void AddToInlines(InlineCollection inlines)
            {
                // Children render in list order, so nested splits keep the original order of the
                // text.
                foreach (var childNode in ChildNodes)
                {
                    childNode.AddToInlines(inlines);
                }
            }
        }
    }
}
