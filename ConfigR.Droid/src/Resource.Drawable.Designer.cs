#pragma warning disable 1591

namespace ConfigR.Droid {
    
    
    public partial class Resource {
        public partial class Drawable {
            
            // aapt resource value: 0x7f080006
            public const int abc_ab_share_pack_mtrl_alpha = 2131165190;
            
            // aapt resource value: 0x7f080007
            public const int abc_action_bar_item_background_material = 2131165191;
            
            // aapt resource value: 0x7f080008
            public const int abc_btn_borderless_material = 2131165192;
            
            // aapt resource value: 0x7f080009
            public const int abc_btn_check_material = 2131165193;
            
            // aapt resource value: 0x7f08000a
            public const int abc_btn_check_material_anim = 2131165194;
            
            // aapt resource value: 0x7f08000b
            public const int abc_btn_check_to_on_mtrl_000 = 2131165195;
            
            // aapt resource value: 0x7f08000c
            public const int abc_btn_check_to_on_mtrl_015 = 2131165196;
            
            // aapt resource value: 0x7f08000d
            public const int abc_btn_colored_material = 2131165197;
            
            // aapt resource value: 0x7f08000e
            public const int abc_btn_default_mtrl_shape = 2131165198;
            
            // aapt resource value: 0x7f08000f
            public const int abc_btn_radio_material = 2131165199;
            
            // aapt resource value: 0x7f080010
            public const int abc_btn_radio_material_anim = 2131165200;
            
            // aapt resource value: 0x7f080011
            public const int abc_btn_radio_to_on_mtrl_000 = 2131165201;
            
            // aapt resource value: 0x7f080012
            public const int abc_btn_radio_to_on_mtrl_015 = 2131165202;
            
            // aapt resource value: 0x7f080013
            public const int abc_btn_switch_to_on_mtrl_00001 = 2131165203;
            
            // aapt resource value: 0x7f080014
            public const int abc_btn_switch_to_on_mtrl_00012 = 2131165204;
            
            // aapt resource value: 0x7f080015
            public const int abc_cab_background_internal_bg = 2131165205;
            
            // aapt resource value: 0x7f080016
            public const int abc_cab_background_top_material = 2131165206;
            
            // aapt resource value: 0x7f080017
            public const int abc_cab_background_top_mtrl_alpha = 2131165207;
            
            // aapt resource value: 0x7f080018
            public const int abc_control_background_material = 2131165208;
            
            // aapt resource value: 0x7f080019
            public const int abc_dialog_material_background = 2131165209;
            
            // aapt resource value: 0x7f08001a
            public const int abc_edit_text_material = 2131165210;
            
            // aapt resource value: 0x7f08001b
            public const int abc_ic_ab_back_material = 2131165211;
            
            // aapt resource value: 0x7f08001c
            public const int abc_ic_arrow_drop_right_black_24dp = 2131165212;
            
            // aapt resource value: 0x7f08001d
            public const int abc_ic_clear_material = 2131165213;
            
            // aapt resource value: 0x7f08001e
            public const int abc_ic_commit_search_api_mtrl_alpha = 2131165214;
            
            // aapt resource value: 0x7f08001f
            public const int abc_ic_go_search_api_material = 2131165215;
            
            // aapt resource value: 0x7f080020
            public const int abc_ic_menu_copy_mtrl_am_alpha = 2131165216;
            
            // aapt resource value: 0x7f080021
            public const int abc_ic_menu_cut_mtrl_alpha = 2131165217;
            
            // aapt resource value: 0x7f080022
            public const int abc_ic_menu_overflow_material = 2131165218;
            
            // aapt resource value: 0x7f080023
            public const int abc_ic_menu_paste_mtrl_am_alpha = 2131165219;
            
            // aapt resource value: 0x7f080024
            public const int abc_ic_menu_selectall_mtrl_alpha = 2131165220;
            
            // aapt resource value: 0x7f080025
            public const int abc_ic_menu_share_mtrl_alpha = 2131165221;
            
            // aapt resource value: 0x7f080026
            public const int abc_ic_search_api_material = 2131165222;
            
            // aapt resource value: 0x7f080027
            public const int abc_ic_voice_search_api_material = 2131165223;
            
            // aapt resource value: 0x7f080028
            public const int abc_item_background_holo_dark = 2131165224;
            
            // aapt resource value: 0x7f080029
            public const int abc_item_background_holo_light = 2131165225;
            
            // aapt resource value: 0x7f08002a
            public const int abc_list_divider_material = 2131165226;
            
            // aapt resource value: 0x7f08002b
            public const int abc_list_divider_mtrl_alpha = 2131165227;
            
            // aapt resource value: 0x7f08002c
            public const int abc_list_focused_holo = 2131165228;
            
            // aapt resource value: 0x7f08002d
            public const int abc_list_longpressed_holo = 2131165229;
            
            // aapt resource value: 0x7f08002e
            public const int abc_list_pressed_holo_dark = 2131165230;
            
            // aapt resource value: 0x7f08002f
            public const int abc_list_pressed_holo_light = 2131165231;
            
            // aapt resource value: 0x7f080030
            public const int abc_list_selector_background_transition_holo_dark = 2131165232;
            
            // aapt resource value: 0x7f080031
            public const int abc_list_selector_background_transition_holo_light = 2131165233;
            
            // aapt resource value: 0x7f080032
            public const int abc_list_selector_disabled_holo_dark = 2131165234;
            
            // aapt resource value: 0x7f080033
            public const int abc_list_selector_disabled_holo_light = 2131165235;
            
            // aapt resource value: 0x7f080034
            public const int abc_list_selector_holo_dark = 2131165236;
            
            // aapt resource value: 0x7f080035
            public const int abc_list_selector_holo_light = 2131165237;
            
            // aapt resource value: 0x7f080036
            public const int abc_menu_hardkey_panel_mtrl_mult = 2131165238;
            
            // aapt resource value: 0x7f080037
            public const int abc_popup_background_mtrl_mult = 2131165239;
            
            // aapt resource value: 0x7f080038
            public const int abc_ratingbar_indicator_material = 2131165240;
            
            // aapt resource value: 0x7f080039
            public const int abc_ratingbar_material = 2131165241;
            
            // aapt resource value: 0x7f08003a
            public const int abc_ratingbar_small_material = 2131165242;
            
            // aapt resource value: 0x7f08003b
            public const int abc_scrubber_control_off_mtrl_alpha = 2131165243;
            
            // aapt resource value: 0x7f08003c
            public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131165244;
            
            // aapt resource value: 0x7f08003d
            public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131165245;
            
            // aapt resource value: 0x7f08003e
            public const int abc_scrubber_primary_mtrl_alpha = 2131165246;
            
            // aapt resource value: 0x7f08003f
            public const int abc_scrubber_track_mtrl_alpha = 2131165247;
            
            // aapt resource value: 0x7f080040
            public const int abc_seekbar_thumb_material = 2131165248;
            
            // aapt resource value: 0x7f080041
            public const int abc_seekbar_tick_mark_material = 2131165249;
            
            // aapt resource value: 0x7f080042
            public const int abc_seekbar_track_material = 2131165250;
            
            // aapt resource value: 0x7f080043
            public const int abc_spinner_mtrl_am_alpha = 2131165251;
            
            // aapt resource value: 0x7f080044
            public const int abc_spinner_textfield_background_material = 2131165252;
            
            // aapt resource value: 0x7f080045
            public const int abc_star_black_48dp = 2131165253;
            
            // aapt resource value: 0x7f080046
            public const int abc_star_half_black_48dp = 2131165254;
            
            // aapt resource value: 0x7f080047
            public const int abc_switch_thumb_material = 2131165255;
            
            // aapt resource value: 0x7f080048
            public const int abc_switch_track_mtrl_alpha = 2131165256;
            
            // aapt resource value: 0x7f080049
            public const int abc_tab_indicator_material = 2131165257;
            
            // aapt resource value: 0x7f08004a
            public const int abc_tab_indicator_mtrl_alpha = 2131165258;
            
            // aapt resource value: 0x7f08004f
            public const int abc_textfield_activated_mtrl_alpha = 2131165263;
            
            // aapt resource value: 0x7f080050
            public const int abc_textfield_default_mtrl_alpha = 2131165264;
            
            // aapt resource value: 0x7f080051
            public const int abc_textfield_search_activated_mtrl_alpha = 2131165265;
            
            // aapt resource value: 0x7f080052
            public const int abc_textfield_search_default_mtrl_alpha = 2131165266;
            
            // aapt resource value: 0x7f080053
            public const int abc_textfield_search_material = 2131165267;
            
            // aapt resource value: 0x7f08004b
            public const int abc_text_cursor_material = 2131165259;
            
            // aapt resource value: 0x7f08004c
            public const int abc_text_select_handle_left_mtrl = 2131165260;
            
            // aapt resource value: 0x7f08004d
            public const int abc_text_select_handle_middle_mtrl = 2131165261;
            
            // aapt resource value: 0x7f08004e
            public const int abc_text_select_handle_right_mtrl = 2131165262;
            
            // aapt resource value: 0x7f080054
            public const int abc_vector_test = 2131165268;

            // aapt resource value: 0x7f080055
            public const int Avatar1 = 2131165269;

            // aapt resource value: 0x7f080056
            public const int Avatar10 = 2131165270;

            // aapt resource value: 0x7f080057
            public const int Avatar11 = 2131165271;

            // aapt resource value: 0x7f080058
            public const int Avatar12 = 2131165272;

            // aapt resource value: 0x7f080059
            public const int Avatar13 = 2131165273;

            // aapt resource value: 0x7f08005a
            public const int Avatar14 = 2131165274;

            // aapt resource value: 0x7f08005b
            public const int Avatar15 = 2131165275;

            // aapt resource value: 0x7f08005c
            public const int Avatar16 = 2131165276;

            // aapt resource value: 0x7f08005d
            public const int Avatar17 = 2131165277;

            // aapt resource value: 0x7f08005e
            public const int Avatar18 = 2131165278;

            // aapt resource value: 0x7f08005f
            public const int Avatar19 = 2131165279;

            // aapt resource value: 0x7f080060
            public const int Avatar2 = 2131165280;

            // aapt resource value: 0x7f080061
            public const int Avatar20 = 2131165281;

            // aapt resource value: 0x7f080062
            public const int Avatar21 = 2131165282;

            // aapt resource value: 0x7f080063
            public const int Avatar22 = 2131165283;

            // aapt resource value: 0x7f080064
            public const int Avatar23 = 2131165284;

            // aapt resource value: 0x7f080065
            public const int Avatar24 = 2131165285;

            // aapt resource value: 0x7f080066
            public const int Avatar25 = 2131165286;

            // aapt resource value: 0x7f080067
            public const int Avatar26 = 2131165287;

            // aapt resource value: 0x7f080068
            public const int Avatar27 = 2131165288;

            // aapt resource value: 0x7f080069
            public const int Avatar28 = 2131165289;

            // aapt resource value: 0x7f08006a
            public const int Avatar29 = 2131165290;

            // aapt resource value: 0x7f08006b
            public const int Avatar3 = 2131165291;

            // aapt resource value: 0x7f08006c
            public const int Avatar30 = 2131165292;

            // aapt resource value: 0x7f08006d
            public const int Avatar4 = 2131165293;

            // aapt resource value: 0x7f08006e
            public const int Avatar5 = 2131165294;

            // aapt resource value: 0x7f08006f
            public const int Avatar6 = 2131165295;

            // aapt resource value: 0x7f080070
            public const int Avatar7 = 2131165296;

            // aapt resource value: 0x7f080071
            public const int Avatar8 = 2131165297;

            // aapt resource value: 0x7f080072
            public const int Avatar9 = 2131165298;

            // aapt resource value: 0x7f080073
            public const int avd_hide_password = 2131165299;

            // aapt resource value: 0x7f080074
            public const int avd_show_password = 2131165300;
            
            // aapt resource value: 0x7f080075
            public const int B2C_top_cut = 2131165301;

            // aapt resource value: 0x7f080076
            public const int bg_solid = 2131165302;

            // aapt resource value: 0x7f080077
            public const int btn_checkbox_checked_mtrl = 2131165303;
            
            // aapt resource value: 0x7f080078
            public const int btn_checkbox_checked_to_unchecked_mtrl_animation = 2131165304;
            
            // aapt resource value: 0x7f080079
            public const int btn_checkbox_unchecked_mtrl = 2131165305;
            
            // aapt resource value: 0x7f08007a
            public const int btn_checkbox_unchecked_to_checked_mtrl_animation = 2131165306;
            
            // aapt resource value: 0x7f08007b
            public const int btn_radio_off_mtrl = 2131165307;
            
            // aapt resource value: 0x7f08007c
            public const int btn_radio_off_to_on_mtrl_animation = 2131165308;
            
            // aapt resource value: 0x7f08007d
            public const int btn_radio_on_mtrl = 2131165309;
            
            // aapt resource value: 0x7f08007e
            public const int btn_radio_on_to_off_mtrl_animation = 2131165310;
            
            // aapt resource value: 0x7f08007f
            public const int circle = 2131165311;

            // aapt resource value: 0x7f080080
            public const int clear_button_icon = 2131165312;

            // aapt resource value: 0x7f080081
            public const int design_fab_background = 2131165313;

            // aapt resource value: 0x7f080082
            public const int design_ic_visibility = 2131165314;

            // aapt resource value: 0x7f080083
            public const int design_ic_visibility_off = 2131165315;

            // aapt resource value: 0x7f080084
            public const int design_password_eye = 2131165316;
            
            // aapt resource value: 0x7f080085
            public const int design_snackbar_background = 2131165317;
            
            // aapt resource value: 0x7f080086
            public const int gr_alert = 2131165318;
            
            // aapt resource value: 0x7f080087
            public const int gr_confirmationtick = 2131165319;
            
            // aapt resource value: 0x7f080088
            public const int gr_connectedtoper = 2131165320;
            
            // aapt resource value: 0x7f080089
            public const int gr_connectedtoproduct = 2131165321;
            
            // aapt resource value: 0x7f08008a
            public const int gr_connectingtoper = 2131165322;
            
            // aapt resource value: 0x7f08008b
            public const int gr_linking = 2131165323;
            
            // aapt resource value: 0x7f08008c
            public const int gr_otp_plx = 2131165324;
            
            // aapt resource value: 0x7f08008d
            public const int gr_otp_plx_yes = 2131165325;
            
            // aapt resource value: 0x7f08008e
            public const int gr_pername = 2131165326;
            
            // aapt resource value: 0x7f08008f
            public const int gr_productname = 2131165327;
            
            // aapt resource value: 0x7f080090
            public const int gr_progressbar = 2131165328;
            
            // aapt resource value: 0x7f080091
            public const int gr_qr = 2131165329;
            
            // aapt resource value: 0x7f0800ed
            public const int icon = 2131165421;
            
            // aapt resource value: 0x7f080092
            public const int ic_account = 2131165330;
            
            // aapt resource value: 0x7f080093
            public const int ic_accounton = 2131165331;
            
            // aapt resource value: 0x7f080094
            public const int ic_adaptivestart = 2131165332;
            
            // aapt resource value: 0x7f080095
            public const int ic_add_circle = 2131165333;
            
            // aapt resource value: 0x7f080096
            public const int ic_add_timeblock = 2131165334;
            
            // aapt resource value: 0x7f080097
            public const int ic_arrow_back = 2131165335;
            
            // aapt resource value: 0x7f080098
            public const int ic_arrow_back_w = 2131165336;
            
            // aapt resource value: 0x7f080099
            public const int ic_arrow_down_24dp = 2131165337;
            
            // aapt resource value: 0x7f08009a
            public const int ic_away = 2131165338;
            
            // aapt resource value: 0x7f08009b
            public const int ic_boost = 2131165339;
            
            // aapt resource value: 0x7f08009c
            public const int ic_cancel = 2131165340;
            
            // aapt resource value: 0x7f08009d
            public const int ic_chevron_left = 2131165341;
            
            // aapt resource value: 0x7f08009e
            public const int ic_chevron_right = 2131165342;
            
            // aapt resource value: 0x7f08009f
            public const int ic_claim = 2131165343;
            
            // aapt resource value: 0x7f0800a0
            public const int ic_claim_confirm = 2131165344;
            
            // aapt resource value: 0x7f0800a1
            public const int ic_clock_black_24dp = 2131165345;
            
            // aapt resource value: 0x7f0800a2
            public const int ic_close = 2131165346;
            
            // aapt resource value: 0x7f0800a3
            public const int ic_config = 2131165347;
            
            // aapt resource value: 0x7f0800a4
            public const int ic_control = 2131165348;
            
            // aapt resource value: 0x7f0800a5
            public const int ic_controlon = 2131165349;
            
            // aapt resource value: 0x7f0800a6
            public const int ic_copyschedule = 2131165350;
            
            // aapt resource value: 0x7f0800a7
            public const int ic_delete = 2131165351;
            
            // aapt resource value: 0x7f0800a8
            public const int ic_done = 2131165352;
            
            // aapt resource value: 0x7f0800a9
            public const int ic_eco = 2131165353;
            
            // aapt resource value: 0x7f0800aa
            public const int ic_edit = 2131165354;
            
            // aapt resource value: 0x7f0800ab
            public const int ic_editprofile = 2131165355;
            
            // aapt resource value: 0x7f0800ac
            public const int ic_email = 2131165356;
            
            // aapt resource value: 0x7f0800ad
            public const int ic_error = 2131165357;
            
            // aapt resource value: 0x7f0800ae
            public const int ic_errorstatus = 2131165358;
            
            // aapt resource value: 0x7f0800af
            public const int ic_expand_less = 2131165359;
            
            // aapt resource value: 0x7f0800b0
            public const int ic_expand_more = 2131165360;
            
            // aapt resource value: 0x7f0800b1
            public const int ic_expand_w = 2131165361;
            
            // aapt resource value: 0x7f0800b2
            public const int ic_facebook = 2131165362;
            
            // aapt resource value: 0x7f0800b3
            public const int ic_file_copy = 2131165363;
            
            // aapt resource value: 0x7f0800b4
            public const int ic_frost = 2131165364;
            
            // aapt resource value: 0x7f0800b5
            public const int ic_help = 2131165365;
            
            // aapt resource value: 0x7f0800b6
            public const int ic_info = 2131165366;
            
            // aapt resource value: 0x7f0800b7
            public const int ic_info_bt = 2131165367;
            
            // aapt resource value: 0x7f0800b8
            public const int ic_info_productbt = 2131165368;
            
            // aapt resource value: 0x7f0800b9
            public const int ic_info_qr = 2131165369;
            
            // aapt resource value: 0x7f0800ba
            public const int ic_info_visual_check = 2131165370;
            
            // aapt resource value: 0x7f0800bb
            public const int ic_keyboard_black_24dp = 2131165371;
            
            // aapt resource value: 0x7f0800bc
            public const int ic_launcher_background = 2131165372;
            
            // aapt resource value: 0x7f0800bd
            public const int ic_link = 2131165373;
            
            // aapt resource value: 0x7f0800be
            public const int ic_link_off = 2131165374;
            
            // aapt resource value: 0x7f0800bf
            public const int ic_lock = 2131165375;
            
            // aapt resource value: 0x7f0800c0
            public const int ic_logout = 2131165376;
            
            // aapt resource value: 0x7f0800c1
            public const int ic_manual = 2131165377;
            
            // aapt resource value: 0x7f0800c2
            public const int ic_more = 2131165378;
            
            // aapt resource value: 0x7f0800c3
            public const int ic_more_w = 2131165379;
            
            // aapt resource value: 0x7f0800c4
            public const int ic_mtrl_checked_circle = 2131165380;
            
            // aapt resource value: 0x7f0800c5
            public const int ic_mtrl_chip_checked_black = 2131165381;
            
            // aapt resource value: 0x7f0800c6
            public const int ic_mtrl_chip_checked_circle = 2131165382;
            
            // aapt resource value: 0x7f0800c7
            public const int ic_mtrl_chip_close_circle = 2131165383;
            
            // aapt resource value: 0x7f0800c8
            public const int ic_open_in_new = 2131165384;
            
            // aapt resource value: 0x7f0800c9
            public const int ic_over = 2131165385;
            
            // aapt resource value: 0x7f0800ca
            public const int ic_password = 2131165386;
            
            // aapt resource value: 0x7f0800cb
            public const int ic_peroff = 2131165387;
            
            // aapt resource value: 0x7f0800cc
            public const int ic_peron = 2131165388;
            
            // aapt resource value: 0x7f0800cd
            public const int ic_phone = 2131165389;
            
            // aapt resource value: 0x7f0800ce
            public const int ic_poductempty = 2131165390;
            
            // aapt resource value: 0x7f0800cf
            public const int ic_policy = 2131165391;
            
            // aapt resource value: 0x7f0800d0
            public const int ic_productlinkoff = 2131165392;
            
            // aapt resource value: 0x7f0800d1
            public const int ic_productlinkon = 2131165393;
            
            // aapt resource value: 0x7f0800d2
            public const int ic_productlist = 2131165394;
            
            // aapt resource value: 0x7f0800d3
            public const int ic_productliston = 2131165395;
            
            // aapt resource value: 0x7f0800d4
            public const int ic_productoff = 2131165396;
            
            // aapt resource value: 0x7f0800d5
            public const int ic_producton = 2131165397;
            
            // aapt resource value: 0x7f0800d6
            public const int ic_profile = 2131165398;
            
            // aapt resource value: 0x7f0800d7
            public const int ic_profilelist = 2131165399;
            
            // aapt resource value: 0x7f0800d8
            public const int ic_profiles = 2131165400;
            
            // aapt resource value: 0x7f0800d9
            public const int ic_profileson = 2131165401;
            
            // aapt resource value: 0x7f0800da
            public const int ic_release = 2131165402;
            
            // aapt resource value: 0x7f0800db
            public const int ic_release_confirm = 2131165403;
            
            // aapt resource value: 0x7f0800dc
            public const int ic_remove_timeblock = 2131165404;
            
            // aapt resource value: 0x7f0800dd
            public const int ic_rf = 2131165405;
            
            // aapt resource value: 0x7f0800df
            public const int ic_selected = 2131165407;
            
            // aapt resource value: 0x7f0800de
            public const int ic_select_all = 2131165406;
            
            // aapt resource value: 0x7f0800e0
            public const int ic_setback = 2131165408;
            
            // aapt resource value: 0x7f0800e1
            public const int ic_shedule = 2131165409;
            
            // aapt resource value: 0x7f0800e2
            public const int ic_small_eye = 2131165410;
            
            // aapt resource value: 0x7f0800e3
            public const int ic_small_eye_slash = 2131165411;
            
            // aapt resource value: 0x7f0800e4
            public const int ic_sound = 2131165412;
            
            // aapt resource value: 0x7f0800e5
            public const int ic_successstatus = 2131165413;
            
            // aapt resource value: 0x7f0800e6
            public const int ic_tick = 2131165414;
            
            // aapt resource value: 0x7f0800e7
            public const int ic_tooltip = 2131165415;
            
            // aapt resource value: 0x7f0800e8
            public const int ic_transfer = 2131165416;
            
            // aapt resource value: 0x7f0800e9
            public const int ic_verified = 2131165417;
            
            // aapt resource value: 0x7f0800ea
            public const int ic_verify = 2131165418;
            
            // aapt resource value: 0x7f0800eb
            public const int ic_wifi = 2131165419;
            
            // aapt resource value: 0x7f0800ec
            public const int ic_window = 2131165420;
            
            // aapt resource value: 0x7f0800ee
            public const int img_info_AR_1 = 2131165422;
            
            // aapt resource value: 0x7f0800ef
            public const int img_info_AR_2 = 2131165423;
            
            // aapt resource value: 0x7f0800f0
            public const int img_info_AR_3 = 2131165424;
            
            // aapt resource value: 0x7f0800f1
            public const int img_info_AS_1 = 2131165425;

            // aapt resource value: 0x7f0800f2
            public const int img_info_AS_2 = 2131165426;

            // aapt resource value: 0x7f0800f3
            public const int img_info_bt = 2131165427;

            // aapt resource value: 0x7f0800f4
            public const int img_info_claim = 2131165428;

            // aapt resource value: 0x7f0800f5
            public const int img_info_help = 2131165429;

            // aapt resource value: 0x7f0800f6
            public const int img_info_help1 = 2131165430;

            // aapt resource value: 0x7f0800f7
            public const int img_info_help2 = 2131165431;

            // aapt resource value: 0x7f0800f8
            public const int img_info_locateqr = 2131165432;

            // aapt resource value: 0x7f0800f9
            public const int img_info_locateqr2 = 2131165433;

            // aapt resource value: 0x7f0800fb
            public const int img_info_productbt = 2131165435;

            // aapt resource value: 0x7f0800fc
            public const int img_info_productbt_plx = 2131165436;

            // aapt resource value: 0x7f0800fd
            public const int img_info_productbt_vfe = 2131165437;

            // aapt resource value: 0x7f0800fe
            public const int img_info_productbt_wdc = 2131165438;

            // aapt resource value: 0x7f0800fa
            public const int img_info_product_link = 2131165434;

            // aapt resource value: 0x7f0800ff
            public const int img_info_profile = 2131165439;

            // aapt resource value: 0x7f080101
            public const int inputlayout_togglecollapseicon = 2131165441;

            // aapt resource value: 0x7f080102
            public const int inputlayout_togglevisibleicon = 2131165442;

            // aapt resource value: 0x7f080100
            public const int input_layout_drop_down_icon = 2131165440;
            
            // aapt resource value: 0x7f080103
            public const int launcher_foreground = 2131165443;

            // aapt resource value: 0x7f080104
            public const int logo = 2131165444;

            // aapt resource value: 0x7f080105
            public const int logo_configr_loading = 2131165445;

            // aapt resource value: 0x7f080106
            public const int logo_configr_login = 2131165446;

            // aapt resource value: 0x7f080107
            public const int logo_brisaro = 2131165447;

            // aapt resource value: 0x7f080108
            public const int logo_toolkit = 2131165448;

            // aapt resource value: 0x7f080109
            public const int logo_toolkit_loading = 2131165449;

            // aapt resource value: 0x7f08010a
            public const int material_cursor_drawable = 2131165450;

            // aapt resource value: 0x7f08010b
            public const int material_ic_calendar_black_24dp = 2131165451;

            // aapt resource value: 0x7f08010c
            public const int material_ic_clear_black_24dp = 2131165452;

            // aapt resource value: 0x7f08010d
            public const int material_ic_edit_black_24dp = 2131165453;

            // aapt resource value: 0x7f08010e
            public const int material_ic_keyboard_arrow_left_black_24dp = 2131165454;

            // aapt resource value: 0x7f08010f
            public const int material_ic_keyboard_arrow_next_black_24dp = 2131165455;

            // aapt resource value: 0x7f080110
            public const int material_ic_keyboard_arrow_previous_black_24dp = 2131165456;

            // aapt resource value: 0x7f080111
            public const int material_ic_keyboard_arrow_right_black_24dp = 2131165457;

            // aapt resource value: 0x7f080112
            public const int material_ic_menu_arrow_down_black_24dp = 2131165458;

            // aapt resource value: 0x7f080113
            public const int material_ic_menu_arrow_up_black_24dp = 2131165459;

            // aapt resource value: 0x7f080114
            public const int mtrl_dialog_background = 2131165460;
            
            // aapt resource value: 0x7f080115
            public const int mtrl_dropdown_arrow = 2131165461;

            // aapt resource value: 0x7f080116
            public const int mtrl_ic_arrow_drop_down = 2131165462;

            // aapt resource value: 0x7f080117
            public const int mtrl_ic_arrow_drop_up = 2131165463;

            // aapt resource value: 0x7f080118
            public const int mtrl_ic_cancel = 2131165464;

            // aapt resource value: 0x7f080119
            public const int mtrl_ic_error = 2131165465;

            public const int mtrl_navigation_bar_item_background = 2131165466;

            public const int mtrl_popupmenu_background = 2131165467;

            public const int mtrl_popupmenu_background_dark = 2131165468;

            public const int mtrl_tabs_default_indicator = 2131165469;

            public const int navigation_empty_icon = 2131165470;

            public const int notification_action_background = 2131165471;

            public const int notification_bg = 2131165472;

            public const int notification_bg_low = 2131165473;

            public const int notification_bg_low_normal = 2131165474;

            public const int notification_bg_low_pressed = 2131165475;

            public const int notification_bg_normal = 2131165476;

            public const int notification_bg_normal_pressed = 2131165477;

            public const int notification_icon_background = 2131165478;

            public const int notification_template_icon_bg = 2131165479;

            public const int notification_template_icon_low_bg = 2131165480;

            public const int notification_tile_bg = 2131165481;

            public const int notify_panel_notification_icon_bg = 2131165482;
            
            // aapt resource value: 0x7f08012b
            public const int Part_of = 2131165483;

            // aapt resource value: 0x7f08012c
            public const int preference_list_divider_material = 2131165484;

            // aapt resource value: 0x7f08012d
            public const int qr_code_24px = 2131165485;

            // aapt resource value: 0x7f08012e
            public const int QRphoto = 2131165486;

            // aapt resource value: 0x7f08012f
            public const int radio_button_checked_24px = 2131165487;

            // aapt resource value: 0x7f080130
            public const int radio_button_unchecked_24px = 2131165488;

            // aapt resource value: 0x7f080131
            public const int roundedbg = 2131165489;

            // aapt resource value: 0x7f080132
            public const int roundedbgdark = 2131165490;

            // aapt resource value: 0x7f080133
            public const int sfcheckbox_animation = 2131165491;

            // aapt resource value: 0x7f080134
            public const int sfcheckbox_checked = 2131165492;

            // aapt resource value: 0x7f080135
            public const int sfcheckbox_checked_indeterminate = 2131165493;

            // aapt resource value: 0x7f080136
            public const int sfcheckbox_checked_unchecked = 2131165494;

            // aapt resource value: 0x7f080137
            public const int sfcheckbox_indeterminate = 2131165495;

            // aapt resource value: 0x7f080138
            public const int sfcheckbox_indeterminate_checked = 2131165496;

            // aapt resource value: 0x7f080139
            public const int sfcheckbox_indeterminate_unchecked = 2131165497;

            // aapt resource value: 0x7f08013a
            public const int sfcheckbox_unchecked = 2131165498;

            // aapt resource value: 0x7f08013b
            public const int sfcheckbox_unchecked_checked = 2131165499;

            // aapt resource value: 0x7f08013c
            public const int sfcheckbox_unchecked_indeterminate = 2131165500;

            // aapt resource value: 0x7f08013d
            public const int sfprogressbar_determinate_linear = 2131165501;

            // aapt resource value: 0x7f08013e
            public const int sfprogressbar_indeterminate_circular = 2131165502;

            // aapt resource value: 0x7f08013f
            public const int sfprogressbar_indeterminate_linear = 2131165503;

            // aapt resource value: 0x7f080140
            public const int shadow_effect = 2131165504;

            // aapt resource value: 0x7f080141
            public const int test_custom_background = 2131165505;
            
            // aapt resource value: 0x7f080142
            public const int toastBackground = 2131165506;

            // aapt resource value: 0x7f080143
            public const int toggle_off = 2131165507;

            // aapt resource value: 0x7f080144
            public const int toggle_on = 2131165508;
            
            // aapt resource value: 0x7f080145
            public const int tooltip_frame_dark = 2131165509;

            // aapt resource value: 0x7f080146
            public const int tooltip_frame_light = 2131165510;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }

    }
}
#pragma warning restore 1591
