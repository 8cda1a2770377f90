/*
 * Holds the launcher's user-facing text in fourteen languages and returns the string for the
 * active language. Each key in S maps to an array with one entry per row of All, and the shared
 * static Index selects both the row in All and the matching slot in every array, so T, Rtl, Code
 * and GameCode all follow one selection. The static constructor checks every array against All
 * before any member can be used. Detect turns a stored code into an index that Set accepts; Set
 * then stores Index and raises Changed so listeners can fetch fresh text through T. AppVersion
 * does not depend on the language state and reads the assembly version each time it is accessed.
 */
using System;
using System.Globalization;

namespace LorneTor;

/// <summary>
/// Multi-language strings for the launcher.
///
/// Every field below has FOURTEEN translations: index 0 English, 1
/// Brazilian Portuguese, 2 Spanish, 3 German, 4 French, 5 Italian,
/// 6 Russian, 7 Turkish, 8 Japanese, 9 Korean, 10 Chinese Simplified,
/// 11 Chinese Traditional, 12 Arabic (RTL) and 13 Thai. Keep that
/// order.
///
/// To add a language: append its row (locale code, native name used in
/// the menu, whether it is right-to-left) to All, and append its
/// translation to each array in S.
/// </summary>
public static class Lang
{
    /// <summary>
    /// Supported languages: launcher locale code, name shown in the
    /// menu, and whether the interface is right-to-left.
    /// </summary>
    public static readonly (string Code, string Name, bool Rtl)[] All =
    {
        ("en", "English", false),
        ("pt-BR", "Português (Brasil)", false),
        ("es", "Español", false),
        ("de", "Deutsch", false),
        ("fr", "Français", false),
        ("it", "Italiano", false),
        ("ru", "Русский", false),
        ("tr", "Türkçe", false),
        ("ja", "日本語", false),
        ("ko", "한국어", false),
        ("zh-CN", "简体中文", false),
        ("zh-TW", "繁體中文", false),
        ("ar", "العربية", true),
        ("th", "ไทย", false),
    };

    /// <summary>
    /// Maps each text key to its translations, where slot i belongs to the language in All[i]. Keys
    /// use the dictionary's default comparer, which is ordinal and case-sensitive. Entries are
    /// written with indexer syntax, so a repeated key silently replaces the earlier array instead
    /// of throwing. Placeholders such as {0}, {1} and {2} are bound by number, so a translation may
    /// reorder them. The Korean "downloading" text puts {1} before {0}, and it still shows the
    /// total after the downloaded amount's label order for that language.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, string[]> S = new()
    {
        ["nav_home"] = L("HOME", "INÍCIO", "INICIO", "START", "ACCUEIL", "HOME", "ГЛАВНАЯ", "ANA SAYFA", "ホーム", "홈", "首页", "首頁", "الرئيسية", "หน้าแรก"),
        ["nav_updates"] = L("UPDATES", "ATUALIZAÇÕES", "ACTUALIZACIONES", "AKTUALISIERUNGEN", "MISES À JOUR", "AGGIORNAMENTI", "ОБНОВЛЕНИЯ", "GÜNCELLEMELER", "アップデート", "업데이트", "更新", "更新", "التحديثات", "การอัปเดต"),
        ["nav_conn"] = L("CONNECTION", "CONEXÃO", "CONEXIÓN", "VERBINDUNG", "CONNEXION", "CONNESSIONE", "СОЕДИНЕНИЕ", "BAĞLANTI", "接続", "연결", "连接", "連線", "الاتصال", "การเชื่อมต่อ"),
        ["tagline"] = L(
            "A NEW ERA.\nTHE SAME COMBAT.", "UMA NOVA ERA.\nO MESMO COMBATE.", "UNA NUEVA ERA.\nEL MISMO COMBATE.",
            "EINE NEUE ÄRA.\nDASSELBE GEFECHT.", "UNE NOUVELLE ÈRE.\nLE MÊME COMBAT.", "UNA NUOVA ERA.\nLO STESSO COMBATTIMENTO.",
            "НОВАЯ ЭРА.\nТОТ ЖЕ БОЙ.", "YENİ BİR ÇAĞ.\nAYNI SAVAŞ.", "新時代。\nあの戦いはそのまま。", "새로운 시대.\n변함없는 전투.",
            "新时代。\n同样的战斗。", "新時代。\n同樣的戰鬥。", "عصر جديد.\nالقتال نفسه.", "ยุคใหม่\nการต่อสู้เดิม"),
        ["beta"] = L("BETA SEASON", "TEMPORADA BETA", "TEMPORADA BETA", "BETA-SAISON", "SAISON BÊTA",
            "STAGIONE BETA", "БЕТА-СЕЗОН", "BETA SEZONU", "ベータシーズン", "베타 시즌", "测试赛季", "測試賽季", "الموسم التجريبي", "ซีซันเบต้า"),
        ["t_verifying"] = L("VERIFYING FILES...", "VERIFICANDO ARQUIVOS...", "COMPROBANDO ARCHIVOS...", "DATEIEN WERDEN GEPRÜFT...",
            "VÉRIFICATION DES FICHIERS...", "VERIFICA DEI FILE...", "ПРОВЕРКА ФАЙЛОВ...", "DOSYALAR DOĞRULANIYOR...",
            "ファイルを確認中...", "파일 확인 중...", "正在校验文件...", "正在驗證檔案...", "جارٍ التحقق من الملفات...", "กำลังตรวจสอบไฟล์..."),
        ["t_launcher"] = L("CHECKING THE LAUNCHER...", "VERIFICANDO O LAUNCHER...", "COMPROBANDO EL LAUNCHER...", "LAUNCHER WIRD GEPRÜFT...",
            "VÉRIFICATION DU LAUNCHER...", "CONTROLLO DEL LAUNCHER...", "ПРОВЕРКА ЛАУНЧЕРА...", "LAUNCHER KONTROL EDİLİYOR...",
            "ランチャーを確認中...", "런처 확인 중...", "正在检查启动器...", "正在檢查啟動器...", "جارٍ فحص المشغّل...", "กำลังตรวจสอบตัวเปิดเกม..."),
        ["t_updating"] = L("UPDATING GAME...", "ATUALIZANDO JOGO...", "ACTUALIZANDO EL JUEGO...", "SPIEL WIRD AKTUALISIERT...",
            "MISE À JOUR DU JEU...", "AGGIORNAMENTO DEL GIOCO...", "ОБНОВЛЕНИЕ ИГРЫ...", "OYUN GÜNCELLENİYOR...",
            "ゲームを更新中...", "게임 업데이트 중...", "正在更新游戏...", "正在更新遊戲...", "جارٍ تحديث اللعبة...", "กำลังอัปเดตเกม..."),
        ["t_done"] = L("GAME UP TO DATE", "JOGO ATUALIZADO", "JUEGO ACTUALIZADO", "SPIEL AKTUELL", "JEU À JOUR",
            "GIOCO AGGIORNATO", "ИГРА ОБНОВЛЕНА", "OYUN GÜNCEL", "ゲームは最新です", "게임이 최신 상태입니다", "游戏已是最新", "遊戲已是最新", "اللعبة محدّثة", "เกมเป็นเวอร์ชันล่าสุด"),
        ["t_cancelled"] = L("UPDATE CANCELLED", "ATUALIZAÇÃO CANCELADA", "ACTUALIZACIÓN CANCELADA", "AKTUALISIERUNG ABGEBROCHEN", "MISE À JOUR ANNULÉE",
            "AGGIORNAMENTO ANNULLATO", "ОБНОВЛЕНИЕ ОТМЕНЕНО", "GÜNCELLEME İPTAL EDİLDİ", "アップデートをキャンセルしました",
            "업데이트가 취소되었습니다", "更新已取消", "更新已取消", "تم إلغاء التحديث", "ยกเลิกการอัปเดตแล้ว"),
        ["t_failed"] = L("UPDATE FAILED", "FALHA NA ATUALIZAÇÃO", "ERROR AL ACTUALIZAR", "AKTUALISIERUNG FEHLGESCHLAGEN", "ÉCHEC DE LA MISE À JOUR",
            "AGGIORNAMENTO NON RIUSCITO", "СБОЙ ОБНОВЛЕНИЯ", "GÜNCELLEME BAŞARISIZ", "アップデートに失敗しました", "업데이트 실패", "更新失败", "更新失敗",
            "فشل التحديث", "อัปเดตไม่สำเร็จ"),
        ["s_checking"] = L("Checking your installation...", "Verificando sua instalação...", "Comprobando tu instalación...",
            "Installation wird geprüft...", "Vérification de votre installation...", "Controllo dell'installazione...",
            "Проверка установки...", "Kurulumunuz kontrol ediliyor...", "インストールを確認しています...", "설치 상태를 확인하는 중...",
            "正在检查安装...", "正在檢查安裝...", "جارٍ فحص التثبيت...", "กำลังตรวจสอบการติดตั้ง..."),
        ["s_searching"] = L("Looking for updates...", "Procurando atualizações...", "Buscando actualizaciones...", "Suche nach Updates...",
            "Recherche de mises à jour...", "Ricerca di aggiornamenti...", "Поиск обновлений...", "Güncellemeler aranıyor...",
            "アップデートを確認しています...", "업데이트를 찾는 중...", "正在查找更新...", "正在尋找更新...", "جارٍ البحث عن تحديثات...", "กำลังค้นหาการอัปเดต..."),
        ["s_uptodate"] = L("All up to date. Ready to play.", "Tudo em dia. Pronto para jogar.", "Todo al día. Listo para jugar.",
            "Alles aktuell. Bereit zum Spielen.", "Tout est à jour. Prêt à jouer.", "Tutto aggiornato. Pronto a giocare.",
            "Всё актуально. Можно играть.", "Her şey güncel. Oynamaya hazır.", "最新の状態です。プレイできます。", "모두 최신 상태입니다. 플레이할 준비가 되었습니다.",
            "已是最新，可以开始游戏。", "已是最新，可以開始遊戲。", "كل شيء محدّث. جاهز للعب.", "ทุกอย่างเป็นปัจจุบัน พร้อมเล่นแล้ว"),
        ["s_updated"] = L("{0} file(s) updated. Ready to play.", "{0} arquivo(s) atualizado(s). Pronto para jogar.", "{0} archivo(s) actualizado(s). Listo para jugar.",
            "{0} Datei(en) aktualisiert. Bereit zum Spielen.", "{0} fichier(s) mis à jour. Prêt à jouer.", "{0} file aggiornato/i. Pronto a giocare.",
            "Обновлено файлов: {0}. Можно играть.", "{0} dosya güncellendi. Oynamaya hazır.", "{0} 個のファイルを更新しました。プレイできます。",
            "파일 {0}개를 업데이트했습니다. 플레이할 준비가 되었습니다.", "已更新 {0} 个文件，可以开始游戏。", "已更新 {0} 個檔案，可以開始遊戲。",
            "تم تحديث {0} ملف(ات). جاهز للعب.", "อัปเดต {0} ไฟล์แล้ว พร้อมเล่น"),
        ["s_cancelled"] = L("You cancelled the update.", "Você cancelou a atualização.", "Cancelaste la actualización.",
            "Du hast die Aktualisierung abgebrochen.", "Vous avez annulé la mise à jour.", "Hai annullato l'aggiornamento.",
            "Вы отменили обновление.", "Güncellemeyi iptal ettiniz.", "アップデートをキャンセルしました。", "업데이트를 취소했습니다.",
            "你已取消更新。", "你已取消更新。", "لقد ألغيت التحديث.", "คุณยกเลิกการอัปเดตแล้ว"),
        ["s_noserver"] = L("Could not reach the server. Check your internet connection and try again.",
            "Não foi possível falar com o servidor. Verifique a sua conexão com a internet e tente novamente.",
            "No se pudo contactar con el servidor. Comprueba tu conexión a internet e inténtalo de nuevo.",
            "Der Server ist nicht erreichbar. Prüfe deine Internetverbindung und versuche es erneut.",
            "Impossible de joindre le serveur. Vérifiez votre connexion internet et réessayez.",
            "Impossibile contattare il server. Controlla la connessione a internet e riprova.",
            "Не удалось связаться с сервером. Проверьте подключение к интернету и повторите попытку.",
            "Sunucuya ulaşılamadı. İnternet bağlantınızı kontrol edip tekrar deneyin.",
            "サーバーに接続できません。インターネット接続を確認して、もう一度お試しください。",
            "서버에 연결할 수 없습니다. 인터넷 연결을 확인한 후 다시 시도하세요.",
            "无法连接到服务器。请检查网络连接后重试。", "無法連線到伺服器。請檢查網路連線後重試。",
            "تعذّر الاتصال بالخادم. تحقّق من اتصالك بالإنترنت وأعد المحاولة.",
            "ไม่สามารถเชื่อมต่อกับเซิร์ฟเวอร์ได้ โปรดตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง"),
        ["s_running"] = L("The game is already open. Only one client is allowed at a time.", "O jogo já está aberto. Só é permitido um cliente por vez.",
            "El juego ya está abierto. Solo se permite un cliente a la vez.", "Das Spiel läuft bereits. Es ist nur ein Client gleichzeitig erlaubt.",
            "Le jeu est déjà ouvert. Un seul client à la fois est autorisé.", "Il gioco è già aperto. È consentito un solo client alla volta.",
            "Игра уже запущена. Одновременно можно запускать только один клиент.", "Oyun zaten açık. Aynı anda yalnızca bir istemci açılabilir.",
            "ゲームはすでに起動しています。同時に起動できるクライアントは1つだけです。", "게임이 이미 실행 중입니다. 클라이언트는 한 번에 하나만 실행할 수 있습니다.",
            "游戏已在运行。同一时间只允许运行一个客户端。", "遊戲已在執行。同一時間只允許執行一個用戶端。",
            "اللعبة مفتوحة بالفعل. يُسمح بعميل واحد فقط في كل مرة.", "เกมเปิดอยู่แล้ว อนุญาตให้เปิดได้ครั้งละหนึ่งไคลเอนต์เท่านั้น"),
        ["s_opening"] = L("Starting the game...", "Abrindo o jogo...", "Abriendo el juego...", "Spiel wird gestartet...", "Lancement du jeu...", "Avvio del gioco...",
            "Запуск игры...", "Oyun başlatılıyor...", "ゲームを起動しています...", "게임을 시작하는 중...", "正在启动游戏...", "正在啟動遊戲...", "جارٍ تشغيل اللعبة...", "กำลังเปิดเกม..."),
        ["s_start_fail"] = L("Could not start the game: {0}", "Não foi possível iniciar o jogo: {0}", "No se pudo iniciar el juego: {0}",
            "Das Spiel konnte nicht gestartet werden: {0}", "Impossible de lancer le jeu : {0}", "Impossibile avviare il gioco: {0}",
            "Не удалось запустить игру: {0}", "Oyun başlatılamadı: {0}", "ゲームを起動できませんでした: {0}", "게임을 시작할 수 없습니다: {0}",
            "无法启动游戏：{0}", "無法啟動遊戲：{0}", "تعذّر تشغيل اللعبة: {0}", "ไม่สามารถเปิดเกมได้: {0}"),
        ["s_panel_fail"] = L("Could not open the panel: {0}", "Não foi possível abrir o painel: {0}", "No se pudo abrir el panel: {0}",
            "Das Panel konnte nicht geöffnet werden: {0}", "Impossible d'ouvrir le panneau : {0}", "Impossibile aprire il pannello: {0}",
            "Не удалось открыть панель: {0}", "Panel açılamadı: {0}", "パネルを開けませんでした: {0}", "패널을 열 수 없습니다: {0}",
            "无法打开面板：{0}", "無法開啟面板：{0}", "تعذّر فتح اللوحة: {0}", "ไม่สามารถเปิดแผงได้: {0}"),
        ["s_crash"] = L("The launcher ran into an error: {0}", "O launcher encontrou um erro: {0}", "El launcher encontró un error: {0}",
            "Der Launcher ist auf einen Fehler gestoßen: {0}", "Le launcher a rencontré une erreur : {0}", "Il launcher ha riscontrato un errore: {0}",
            "В лаунчере произошла ошибка: {0}", "Launcher bir hatayla karşılaştı: {0}", "ランチャーでエラーが発生しました: {0}",
            "런처에 오류가 발생했습니다: {0}", "启动器遇到错误：{0}", "啟動器發生錯誤：{0}", "واجه المشغّل خطأ: {0}", "ตัวเปิดเกมพบข้อผิดพลาด: {0}"),
        ["verifying_n"] = L("Verifying files ({0}/{1})", "Verificando arquivos ({0}/{1})", "Comprobando archivos ({0}/{1})", "Dateien werden geprüft ({0}/{1})",
            "Vérification des fichiers ({0}/{1})", "Verifica dei file ({0}/{1})", "Проверка файлов ({0}/{1})", "Dosyalar doğrulanıyor ({0}/{1})",
            "ファイルを確認中 ({0}/{1})", "파일 확인 중 ({0}/{1})", "正在校验文件 ({0}/{1})", "正在驗證檔案 ({0}/{1})",
            "جارٍ التحقق من الملفات ({0}/{1})", "กำลังตรวจสอบไฟล์ ({0}/{1})"),
        ["downloading"] = L("Downloading {0} of {1} MB ({2} MB/s)", "Baixando {0} de {1} MB ({2} MB/s)", "Descargando {0} de {1} MB ({2} MB/s)",
            "Lade {0} von {1} MB ({2} MB/s)", "Téléchargement de {0} sur {1} Mo ({2} Mo/s)", "Download di {0} su {1} MB ({2} MB/s)",
            "Загрузка {0} из {1} МБ ({2} МБ/с)", "{0} / {1} MB indiriliyor ({2} MB/sn)", "{0} / {1} MB をダウンロード中 ({2} MB/秒)",
            "{1}MB 중 {0}MB 다운로드 중 ({2}MB/초)", "正在下载 {0} / {1} MB（{2} MB/秒）", "正在下載 {0} / {1} MB（{2} MB/秒）",
            "جارٍ تنزيل {0} من {1} م.ب ({2} م.ب/ث)", "กำลังดาวน์โหลด {0} จาก {1} MB ({2} MB/วินาที)"),
        ["btn_cancel"] = L("CANCEL\nUPDATE", "CANCELAR\nATUALIZAÇÃO", "CANCELAR\nACTUALIZACIÓN", "AKTUALISIERUNG\nABBRECHEN", "ANNULER\nLA MISE À JOUR",
            "ANNULLA\nAGGIORNAMENTO", "ОТМЕНИТЬ\nОБНОВЛЕНИЕ", "GÜNCELLEMEYİ\nİPTAL ET", "アップデートを\nキャンセル", "업데이트\n취소", "取消\n更新", "取消\n更新",
            "إلغاء\nالتحديث", "ยกเลิก\nการอัปเดต"),
        ["btn_play"] = L("PLAY", "JOGAR", "JUGAR", "SPIELEN", "JOUER", "GIOCA", "ИГРАТЬ", "OYNA", "プレイ", "플레이", "开始游戏", "開始遊戲", "العب", "เล่น"),
        ["btn_retry"] = L("TRY\nAGAIN", "TENTAR\nNOVAMENTE", "REINTENTAR", "ERNEUT\nVERSUCHEN", "RÉESSAYER", "RIPROVA", "ПОВТОРИТЬ", "TEKRAR\nDENE", "もう一度\n試す", "다시\n시도", "重试", "重試", "إعادة\nالمحاولة", "ลอง\nอีกครั้ง"),
        ["btn_panel"] = L("MY PANEL", "MEU PAINEL", "MI PANEL", "MEIN BEREICH", "MON PANNEAU", "IL MIO PANNELLO", "МОЯ ПАНЕЛЬ", "PANELİM", "マイパネル", "내 패널", "我的面板", "我的面板", "لوحتي", "แผงของฉัน"),
        ["c_server"] = L("SERVER", "SERVIDOR", "SERVIDOR", "SERVER", "SERVEUR", "SERVER", "СЕРВЕР", "SUNUCU", "サーバー", "서버", "服务器", "伺服器", "الخادم", "เซิร์ฟเวอร์"),
        ["c_region"] = L("REGION", "REGIÃO", "REGIÓN", "REGION", "RÉGION", "REGIONE", "РЕГИОН", "BÖLGE", "地域", "지역", "地区", "地區", "المنطقة", "ภูมิภาค"),
        ["c_state"] = L("STATUS", "ESTADO", "ESTADO", "STATUS", "ÉTAT", "STATO", "СТАТУС", "DURUM", "状態", "상태", "状态", "狀態", "الحالة", "สถานะ"),
        ["c_latency"] = L("LATENCY", "LATÊNCIA", "LATENCIA", "LATENZ", "LATENCE", "LATENZA", "ЗАДЕРЖКА", "GECİKME", "遅延", "지연 시간", "延迟", "延遲", "زمن الاستجابة", "ค่าหน่วง"),
        ["c_version"] = L("FILES VERSION", "VERSÃO DOS ARQUIVOS", "VERSIÓN DE ARCHIVOS", "DATEIVERSION", "VERSION DES FICHIERS", "VERSIONE DEI FILE",
            "ВЕРСИЯ ФАЙЛОВ", "DOSYA SÜRÜMÜ", "ファイルのバージョン", "파일 버전", "文件版本", "檔案版本", "إصدار الملفات", "เวอร์ชันไฟล์"),
        ["c_online"] = L("Online", "Online", "En línea", "Online", "En ligne", "Online", "В сети", "Çevrimiçi", "オンライン", "온라인", "在线", "線上", "متصل", "ออนไลน์"),
        ["c_offline"] = L("No connection", "Sem conexão", "Sin conexión", "Keine Verbindung", "Pas de connexion", "Nessuna connessione",
            "Нет соединения", "Bağlantı yok", "接続なし", "연결 안 됨", "无连接", "無連線", "لا يوجد اتصال", "ไม่มีการเชื่อมต่อ"),
        ["c_checking"] = L("Checking...", "Verificando...", "Comprobando...", "Prüfe...", "Vérification...", "Verifica...", "Проверка...",
            "Kontrol ediliyor...", "確認中...", "확인 중...", "检查中...", "檢查中...", "جارٍ التحقق...", "กำลังตรวจสอบ..."),
        ["c_global_server"] = L("Global Server",
            "Global Server", "Global Server", "Global Server", "Global Server", "Global Server", "Global Server",
            "Global Server", "Global Server", "Global Server", "Global Server", "Global Server", "Global Server", "Global Server"),
        ["c_region_north_america"] = L("North America",
            "North America", "North America", "North America", "North America", "North America", "North America",
            "North America", "North America", "North America", "North America", "North America", "North America", "North America"),
        ["c_region_south_america"] = L("South America",
            "South America", "South America", "South America", "South America", "South America", "South America",
            "South America", "South America", "South America", "South America", "South America", "South America", "South America"),
        ["c_region_auto"] = L("Automatic", "Automático", "Automático", "Automatisch", "Automatique", "Automatico", "Автоматически",
            "Otomatik", "自動", "자동", "自动", "自動", "تلقائي", "อัตโนมัติ"),
        ["c_region_test"] = L("Test Server", "Servidor de teste", "Servidor de prueba", "Testserver", "Serveur de test", "Server di prova",
            "Тестовый сервер", "Test sunucusu", "テストサーバー", "테스트 서버", "测试服务器", "測試伺服器", "خادم تجريبي", "เซิร์ฟเวอร์ทดสอบ"),
        ["version_label"] = L("LAUNCHER {0}", "LAUNCHER {0}", "LAUNCHER {0}", "LAUNCHER {0}", "LAUNCHER {0}", "LAUNCHER {0}", "ЛАУНЧЕР {0}",
            "LAUNCHER {0}", "ランチャー {0}", "런처 {0}", "启动器 {0}", "啟動器 {0}", "المشغّل {0}", "ตัวเปิดเกม {0}"),
        ["language"] = L("LANGUAGE", "IDIOMA", "IDIOMA", "SPRACHE", "LANGUE", "LINGUA", "ЯЗЫК", "DİL", "言語", "언어", "语言", "語言", "اللغة", "ภาษา"),
        ["l_title"] = L("SIGN IN TO YOUR ACCOUNT", "ENTRAR NA SUA CONTA", "INICIA SESIÓN EN TU CUENTA", "IN DEIN KONTO EINLOGGEN",
            "CONNECTEZ-VOUS À VOTRE COMPTE", "ACCEDI AL TUO ACCOUNT", "ВОЙДИТЕ В СВОЙ АККАУНТ", "HESABINA GİRİŞ YAP", "アカウントにログイン",
            "계정에 로그인", "登录你的账号", "登入你的帳號", "سجّل الدخول إلى حسابك", "เข้าสู่ระบบบัญชีของคุณ"),
        ["l_register_title"] = L("CREATE A NEW ACCOUNT", "CRIAR NOVA CONTA", "CREAR UNA CUENTA NUEVA", "NEUES KONTO ERSTELLEN",
            "CRÉER UN NOUVEAU COMPTE", "CREA UN NUOVO ACCOUNT", "СОЗДАТЬ НОВЫЙ АККАУНТ", "YENİ HESAP OLUŞTUR", "新しいアカウントを作成",
            "새 계정 만들기", "创建新账号", "建立新帳號", "إنشاء حساب جديد", "สร้างบัญชีใหม่"),
        ["l_user"] = L("Username", "Usuário", "Usuario", "Benutzername", "Nom d'utilisateur", "Nome utente", "Имя пользователя", "Kullanıcı adı",
            "ユーザー名", "사용자 이름", "用户名", "使用者名稱", "اسم المستخدم", "ชื่อผู้ใช้"),
        ["l_pass"] = L("Password", "Senha", "Contraseña", "Passwort", "Mot de passe", "Password", "Пароль", "Şifre", "パスワード", "비밀번호", "密码", "密碼", "كلمة المرور", "รหัสผ่าน"),
        ["l_pass2"] = L("Repeat password", "Repita a senha", "Repite la contraseña", "Passwort wiederholen", "Répétez le mot de passe",
            "Ripeti la password", "Повторите пароль", "Şifreyi tekrarla", "パスワードを再入力", "비밀번호 확인", "重复密码", "重複密碼",
            "أعد كتابة كلمة المرور", "ยืนยันรหัสผ่าน"),
        ["l_forgot"] = L("Forgot password", "Esqueci a senha", "Olvidé mi contraseña", "Passwort vergessen", "Mot de passe oublié",
            "Password dimenticata", "Забыли пароль", "Şifremi unuttum", "パスワードを忘れた場合", "비밀번호를 잊으셨나요", "忘记密码", "忘記密碼",
            "نسيت كلمة المرور", "ลืมรหัสผ่าน"),
        ["l_server"] = L("Server", "Servidor", "Servidor", "Server", "Serveur", "Server", "Сервер", "Sunucu", "サーバー", "서버",
            "服务器", "伺服器", "الخادم", "เซิร์ฟเวอร์"),
        ["l_enter"] = L("SIGN IN", "ENTRAR", "INICIAR SESIÓN", "ANMELDEN", "SE CONNECTER", "ACCEDI", "ВОЙТИ", "GİRİŞ YAP", "ログイン",
            "로그인", "登录", "登入", "تسجيل الدخول", "เข้าสู่ระบบ"),
        ["l_back"] = L("Back", "Voltar", "Volver", "Zurück", "Retour", "Indietro", "Назад", "Geri", "戻る", "뒤로", "返回", "返回", "رجوع", "กลับ"),
        ["l_create"] = L("Create account", "Criar conta", "Crear cuenta", "Konto erstellen", "Créer un compte", "Crea account",
            "Создать аккаунт", "Hesap oluştur", "アカウント作成", "계정 만들기", "创建账号", "建立帳號", "إنشاء حساب", "สร้างบัญชี"),
        ["l_create_btn"] = L("CREATE ACCOUNT", "CRIAR CONTA", "CREAR CUENTA", "KONTO ERSTELLEN", "CRÉER UN COMPTE", "CREA ACCOUNT",
            "СОЗДАТЬ АККАУНТ", "HESAP OLUŞTUR", "アカウント作成", "계정 만들기", "创建账号", "建立帳號", "إنشاء حساب", "สร้างบัญชี"),
        ["l_have"] = L("I already have an account", "Já tenho conta", "Ya tengo cuenta", "Ich habe schon ein Konto",
            "J'ai déjà un compte", "Ho già un account", "У меня уже есть аккаунт", "Zaten hesabım var", "アカウントをお持ちの方",
            "이미 계정이 있어요", "我已有账号", "我已有帳號", "لدي حساب بالفعل", "ฉันมีบัญชีแล้ว"),
        ["l_fill"] = L("Enter your username and password.", "Preencha usuário e senha.", "Introduce usuario y contraseña.",
            "Gib Benutzername und Passwort ein.", "Saisissez votre nom d'utilisateur et votre mot de passe.", "Inserisci nome utente e password.",
            "Введите имя пользователя и пароль.", "Kullanıcı adını ve şifreyi girin.", "ユーザー名とパスワードを入力してください。",
            "사용자 이름과 비밀번호를 입력하세요.", "请输入用户名和密码。", "請輸入使用者名稱和密碼。", "أدخل اسم المستخدم وكلمة المرور.", "กรอกชื่อผู้ใช้และรหัสผ่าน"),
        ["l_mismatch"] = L("The passwords do not match.", "As senhas não conferem.", "Las contraseñas no coinciden.", "Die Passwörter stimmen nicht überein.",
            "Les mots de passe ne correspondent pas.", "Le password non coincidono.", "Пароли не совпадают.", "Şifreler eşleşmiyor.",
            "パスワードが一致しません。", "비밀번호가 일치하지 않습니다.", "两次输入的密码不一致。", "兩次輸入的密碼不一致。",
            "كلمتا المرور غير متطابقتين.", "รหัสผ่านไม่ตรงกัน"),
        ["l_created"] = L("Account created. Now just sign in.", "Conta criada. Agora é só entrar.", "Cuenta creada. Ya puedes iniciar sesión.",
            "Konto erstellt. Jetzt nur noch anmelden.", "Compte créé. Il ne reste plus qu'à vous connecter.", "Account creato. Ora puoi accedere.",
            "Аккаунт создан. Теперь войдите.", "Hesap oluşturuldu. Şimdi giriş yapabilirsin.",
            "アカウントを作成しました。ログインしてください。", "계정이 생성되었습니다. 이제 로그인하세요.", "账号已创建，现在可以登录了。",
            "帳號已建立，現在可以登入了。", "تم إنشاء الحساب. يمكنك تسجيل الدخول الآن.", "สร้างบัญชีแล้ว เข้าสู่ระบบได้เลย"),
        ["e_user_len"] = L("Username must be 3 to 24 characters: letters, numbers and _.", "Usuário deve ter 3 a 24 caracteres: letras, números e _.",
            "El usuario debe tener de 3 a 24 caracteres: letras, números y _.", "Der Benutzername muss 3 bis 24 Zeichen lang sein: Buchstaben, Zahlen und _.",
            "Le nom d'utilisateur doit comporter 3 à 24 caractères : lettres, chiffres et _.", "Il nome utente deve avere da 3 a 24 caratteri: lettere, numeri e _.",
            "Имя пользователя: от 3 до 24 символов (буквы, цифры и _).", "Kullanıcı adı 3 ile 24 karakter arasında olmalı: harf, rakam ve _.",
            "ユーザー名は3〜24文字（英数字と _）で入力してください。", "사용자 이름은 3~24자(영문, 숫자, _)여야 합니다.", "用户名需为 3 到 24 个字符：字母、数字和 _。",
            "使用者名稱需為 3 到 24 個字元：字母、數字和 _。", "يجب أن يتكوّن اسم المستخدم من 3 إلى 24 حرفًا: أحرف وأرقام و _.",
            "ชื่อผู้ใช้ต้องมี 3 ถึง 24 ตัวอักษร: ตัวอักษร ตัวเลข และ _"),
        ["e_pass_min"] = L("The password must have at least 8 characters.", "A senha deve ter ao menos 8 caracteres.",
            "La contraseña debe tener al menos 8 caracteres.", "Das Passwort muss mindestens 8 Zeichen lang sein.",
            "Le mot de passe doit comporter au moins 8 caractères.", "La password deve avere almeno 8 caratteri.",
            "Пароль должен содержать не менее 8 символов.", "Şifre en az 8 karakter olmalı.", "パスワードは8文字以上にしてください。",
            "비밀번호는 8자 이상이어야 합니다.", "密码至少需要 8 个字符。", "密碼至少需要 8 個字元。",
            "يجب ألا تقل كلمة المرور عن 8 أحرف.", "รหัสผ่านต้องมีอย่างน้อย 8 ตัวอักษร"),
        ["e_pass_max"] = L("The password can have at most 128 characters.", "A senha deve ter no máximo 128 caracteres.", "La contraseña puede tener como máximo 128 caracteres.",
            "Das Passwort darf höchstens 128 Zeichen lang sein.", "Le mot de passe ne peut pas dépasser 128 caractères.", "La password può avere al massimo 128 caratteri.",
            "Пароль не может быть длиннее 128 символов.", "Şifre en fazla 128 karakter olabilir.", "パスワードは128文字以内にしてください。",
            "비밀번호는 최대 128자까지 가능합니다.", "密码最多 128 个字符。", "密碼最多 128 個字元。",
            "يجب ألا تزيد كلمة المرور عن 128 حرفًا.", "รหัสผ่านต้องมีไม่เกิน 128 ตัวอักษร"),
        ["e_bad_login"] = L("Invalid username or password.", "Usuário ou senha inválidos.", "Usuario o contraseña no válidos.",
            "Ungültiger Benutzername oder ungültiges Passwort.", "Nom d'utilisateur ou mot de passe invalide.", "Nome utente o password non validi.",
            "Неверное имя пользователя или пароль.", "Kullanıcı adı veya şifre geçersiz.", "ユーザー名またはパスワードが正しくありません。",
            "사용자 이름 또는 비밀번호가 올바르지 않습니다.", "用户名或密码无效。", "使用者名稱或密碼無效。",
            "اسم المستخدم أو كلمة المرور غير صحيحة.", "ชื่อผู้ใช้หรือรหัสผ่านไม่ถูกต้อง"),
        ["e_banned"] = L("This account is banned.", "Conta banida.", "Cuenta suspendida.", "Dieses Konto ist gesperrt.", "Ce compte est banni.",
            "Questo account è bannato.", "Аккаунт заблокирован.", "Bu hesap yasaklandı.", "このアカウントはBANされています。", "이 계정은 차단되었습니다.",
            "该账号已被封禁。", "該帳號已被封鎖。", "هذا الحساب محظور.", "บัญชีนี้ถูกแบน"),
        ["e_exists"] = L("That username already exists.", "Esse usuário já existe.", "Ese usuario ya existe.", "Dieser Benutzername ist bereits vergeben.",
            "Ce nom d'utilisateur existe déjà.", "Questo nome utente esiste già.", "Такое имя пользователя уже занято.", "Bu kullanıcı adı zaten var.",
            "このユーザー名はすでに使われています。", "이미 존재하는 사용자 이름입니다.", "该用户名已存在。", "該使用者名稱已存在。",
            "اسم المستخدم هذا موجود بالفعل.", "ชื่อผู้ใช้นี้ถูกใช้แล้ว"),
        ["e_rate"] = L("Too many attempts. Wait a moment and try again.", "Muitas tentativas. Aguarde um pouco e tente de novo.",
            "Demasiados intentos. Espera un momento e inténtalo de nuevo.", "Zu viele Versuche. Warte einen Moment und versuche es erneut.",
            "Trop de tentatives. Patientez un instant puis réessayez.", "Troppi tentativi. Attendi un momento e riprova.",
            "Слишком много попыток. Подождите немного и повторите.", "Çok fazla deneme. Biraz bekleyip tekrar deneyin.",
            "試行回数が多すぎます。しばらく待ってからもう一度お試しください。", "시도 횟수가 너무 많습니다. 잠시 후 다시 시도하세요.",
            "尝试次数过多，请稍等片刻后重试。", "嘗試次數過多，請稍等片刻後重試。", "محاولات كثيرة جدًا. انتظر قليلًا ثم أعد المحاولة.",
            "พยายามมากเกินไป โปรดรอสักครู่แล้วลองอีกครั้ง"),
        ["e_server"] = L("Server error ({0}).", "Erro do servidor ({0}).", "Error del servidor ({0}).", "Serverfehler ({0}).", "Erreur du serveur ({0}).",
            "Errore del server ({0}).", "Ошибка сервера ({0}).", "Sunucu hatası ({0}).", "サーバーエラー ({0})。", "서버 오류 ({0}).",
            "服务器错误（{0}）。", "伺服器錯誤（{0}）。", "خطأ في الخادم ({0}).", "เซิร์ฟเวอร์ผิดพลาด ({0})"),
        ["g_started"] = L("Launcher {0} started.", "Launcher {0} iniciado.", "Launcher {0} iniciado.", "Launcher {0} gestartet.",
            "Launcher {0} démarré.", "Launcher {0} avviato.", "Лаунчер {0} запущен.", "Launcher {0} başlatıldı.", "ランチャー {0} を起動しました。",
            "런처 {0} 시작됨.", "启动器 {0} 已启动。", "啟動器 {0} 已啟動。", "تم تشغيل المشغّل {0}.", "เปิดตัวเปิดเกม {0} แล้ว"),
        ["g_verified"] = L("Installation verified, version {0}.", "Instalação verificada, versão {0}.", "Instalación verificada, versión {0}.",
            "Installation geprüft, Version {0}.", "Installation vérifiée, version {0}.", "Installazione verificata, versione {0}.",
            "Установка проверена, версия {0}.", "Kurulum doğrulandı, sürüm {0}.", "インストールを確認しました（バージョン {0}）。",
            "설치를 확인했습니다 (버전 {0}).", "安装已校验，版本 {0}。", "安裝已驗證，版本 {0}。", "تم التحقق من التثبيت، الإصدار {0}.",
            "ตรวจสอบการติดตั้งแล้ว เวอร์ชัน {0}"),
        ["g_downloaded"] = L("{0} file(s) downloaded, version {1}.", "{0} arquivo(s) baixado(s), versão {1}.", "{0} archivo(s) descargado(s), versión {1}.",
            "{0} Datei(en) geladen, Version {1}.", "{0} fichier(s) téléchargé(s), version {1}.", "{0} file scaricato/i, versione {1}.",
            "Загружено файлов: {0}, версия {1}.", "{0} dosya indirildi, sürüm {1}.", "{0} 個のファイルをダウンロードしました（バージョン {1}）。",
            "파일 {0}개를 다운로드했습니다 (버전 {1}).", "已下载 {0} 个文件，版本 {1}。", "已下載 {0} 個檔案，版本 {1}。",
            "تم تنزيل {0} ملف(ات)، الإصدار {1}.", "ดาวน์โหลด {0} ไฟล์แล้ว เวอร์ชัน {1}"),
        ["g_cancelled"] = L("Update cancelled.", "Atualização cancelada.", "Actualización cancelada.", "Aktualisierung abgebrochen.", "Mise à jour annulée.",
            "Aggiornamento annullato.", "Обновление отменено.", "Güncelleme iptal edildi.", "アップデートをキャンセルしました。", "업데이트가 취소되었습니다.",
            "更新已取消。", "更新已取消。", "تم إلغاء التحديث.", "ยกเลิกการอัปเดตแล้ว"),
        ["g_failed"] = L("Update failed: {0}", "Falha na atualização: {0}", "Error al actualizar: {0}", "Aktualisierung fehlgeschlagen: {0}",
            "Échec de la mise à jour : {0}", "Aggiornamento non riuscito: {0}", "Сбой обновления: {0}", "Güncelleme başarısız: {0}",
            "アップデートに失敗しました: {0}", "업데이트 실패: {0}", "更新失败：{0}", "更新失敗：{0}", "فشل التحديث: {0}", "อัปเดตไม่สำเร็จ: {0}"),
        ["g_selfupdated"] = L("Launcher updated; restarting.", "Launcher atualizado; reabrindo.", "Launcher actualizado; reiniciando.",
            "Launcher aktualisiert; Neustart.", "Launcher mis à jour ; redémarrage.", "Launcher aggiornato; riavvio.", "Лаунчер обновлён; перезапуск.",
            "Launcher güncellendi; yeniden başlatılıyor.", "ランチャーを更新しました。再起動します。", "런처를 업데이트했습니다. 다시 시작합니다.",
            "启动器已更新，正在重新启动。", "啟動器已更新，正在重新啟動。", "تم تحديث المشغّل؛ جارٍ إعادة التشغيل.", "อัปเดตตัวเปิดเกมแล้ว กำลังเริ่มใหม่"),
    };

    /// <summary>
    /// Returns its params array unchanged, so each dictionary entry can be written as a plain
    /// argument list. The array C# builds from those arguments is the same array that is stored in
    /// S. Any array length is accepted here, and the static constructor catches mismatches.
    /// </summary>
    static string[] L(params string[] x) => x;

    /// <summary>
    /// Runs once, after the All and S field initializers and before the first use of any Lang
    /// member. An exception thrown here is wrapped in a TypeInitializationException by the runtime.
    /// After that, every later access to Lang throws as well. A missing or extra translation
    /// therefore stops the launcher the first time it touches this class. Without this check, it
    /// would fail later with an IndexOutOfRangeException or show text in the wrong language. For
    /// example, an array with 13 entries produces a message that contains its key and "13/14".
    /// </summary>
    static Lang()
    {
        // Only the number of entries is compared, not their content. Entries such as
        // c_global_server, which repeat the English text in every slot, pass this check.
        foreach (var kv in S)
            if (kv.Value.Length != All.Length)
                throw new InvalidOperationException($"traducao incompleta: {kv.Key} ({kv.Value.Length}/{All.Length})");
    }

    /// <summary>Index of the active language in the arrays above.</summary>
    public static int Index { get; private set; }

    /// <summary>Right-to-left layout needed (Arabic script).</summary>
    public static bool Rtl => All[Index].Rtl;

    /// <summary>Fires after the active language changes.</summary>
    public static event Action? Changed;

    /// <summary>Text for the active language; placeholders fill in the values.</summary>
    public static string T(string key, params object[] args)
    {
        // An unknown key returns the key itself instead of throwing, so a misspelled key appears
        // on screen as raw text. The lookup is case-sensitive, so "BTN_PLAY" is not found and
        // "BTN_PLAY" is what gets shown.
        if (!S.TryGetValue(key, out string[]? l)) return key;
        // Only Set writes Index, and Set clamps it to 0..All.Length-1. Together with the length
        // check in the static constructor, this means indexing the array cannot go out of range.
        string s = l[Index];
        // With no arguments, the string is returned without formatting, so placeholders appear
        // literally. For example, T("s_updated") shows "{0} file(s) updated...". With arguments,
        // string.Format uses the invariant culture, so decimals use a point even for German or
        // French text. For example, with Index 0, T("downloading", 12.5, 40, 3.2) gives
        // "Downloading 12.5 of 40 MB (3.2 MB/s)". Passing fewer arguments than the highest
        // placeholder number requires throws a FormatException, and extra arguments are ignored.
        return args.Length == 0 ? s : string.Format(CultureInfo.InvariantCulture, s, args);
    }

    /// <summary>
    /// Switches the active language for every member that reads Index, then notifies listeners.
    /// Changed fires on every call, including when the index equals the current one. Handlers
    /// therefore run even when nothing visibly changes.
    /// </summary>
    public static void Set(int index)
    {
        // An out-of-range value falls back to English instead of throwing. For example, both
        // Set(14) and Set(-1) select index 0, so any int is accepted.
        if (index < 0 || index >= All.Length) index = 0;
        // Index must be stored before the event fires, so that handlers reading T, Rtl or Code
        // already see the new language.
        Index = index;
        // Handlers run synchronously on the caller's thread. If a handler throws, the exception
        // leaves Set after Index has already changed, and any handlers after it in the list do not
        // run.
        Changed?.Invoke();
    }

    /// <summary>Index of the saved language code; unknown codes fall back to English.</summary>
    public static int Detect(string saved)
    {
        // Matching is exact and case-insensitive, with no prefix or fallback to a parent language.
        // "PT-br" gives 1, but "pt" or "zh" match nothing. A null value also matches nothing,
        // because the static string.Equals handles null without throwing. Short codes produced by
        // GameCode do not round-trip either: Detect("zt") gives English, not Chinese Traditional.
        int i = Array.FindIndex(All, (l) => string.Equals(l.Code, saved, StringComparison.OrdinalIgnoreCase));
        // FindIndex returns -1 when no row matches, and that case maps to English. The result is
        // always a valid index for Set.
        return i < 0 ? 0 : i;
    }

    /// <summary>Language code stored in the config ("en", "pt-BR", "ja", etc.).</summary>
    public static string Code => All[Index].Code;

    /// <summary>
    /// Version of the running launcher, read from the assembly itself,
    /// so rebuilding always shows the new number.
    /// </summary>
    public static string AppVersion
    {
        // The value is recomputed through reflection on every access and is not cached. Callers
        // that read it often each pay for a fresh assembly name lookup.
        get
        {
            // Reads the version recorded in the assembly's own name, which is nullable when the
            // name carries no version.
            Version? v = typeof(Lang).Assembly.GetName().Version;
            return v is null ? "2.2.3" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    /// <summary>
    /// Language code written into the game's save: country variants map to a
    /// short code ("pt-BR" to "pt", "zh-CN" to "zh", "zh-TW" to "zt"),
    /// the rest keep their code.
    /// </summary>
    public static string GameCode => Code switch
    {
        "pt-BR" => "pt",
        "zh-CN" => "zh",
        "zh-TW" => "zt",
        var c => c,
    };
}
