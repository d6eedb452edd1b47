/*
 * Keeps one shared core that fetches the user's important cards from the web service and mirrors
 * them into every registered DataGridView through one BindingSource. GetInstance builds the config
 * from application settings, creates the core and starts a first fetch. When the sync period is
 * positive, it also starts a Windows Forms timer whose ticks start further fetches. Each fetch
 * runs on a background thread: GoGetTasks waits for the IsLock flag, GetImportantTasks queries
 * card-user records and then tasks, documents, contracts and other allowed types, and RunGetTasks
 * applies the result on each grid's UI thread. RemoveImportantTask, GetAllowCardTypeList and
 * addFileInDocument wait for and take the same flag before talking to the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CyraVan.utils;
using System.Collections;
using System.ComponentModel;
using ReminderCore;
using System.Threading;
using ReminderCore.thesis;
using System.IO;
using ReminderCore.utils;
using System.Net;

namespace CyraVan
{
    public class ImportantCardCore : CoreIT
    {
        public static String NAME = "ImportantCardCore";
        /// <summary>
        /// Guards singleton creation in GetInstance only. The fetch and the server calls use the
        /// IsLock flag instead.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// The space after the colon is part of the custom format, so each formatted date begins
        /// with a space before the two-digit day.
        /// </summary>
        private static String FORMAT_DATE = "{0: dd.MM.yyyy}";
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// Callback run at the end of SaveConfig without a null check, so it must be set before
        /// SaveConfig is called.
        /// </summary>
        private Command commandValue;

        /// <summary>
        /// Set after the first failed fetch so the error dialog appears only once. SaveConfig
        /// clears it, which lets the next failure show the dialog again.
        /// </summary>
        private bool isBadConnection = false;

        /// <summary>
        /// Maps each card id string to the id of its wf$CardUserInfo record. It is refilled on each
        /// fetch that reaches the filtering branch, and is read through Map.
        /// </summary>
        private Hashtable cardUserInfoIdsByCardId = new Hashtable();

        /// <summary>
        /// Busy flag taken by each server operation: callers spin in 10 ms sleeps while it is true,
        /// then set it, and clear it in finally. volatile makes a release on one thread visible to
        /// threads that are spinning.
        /// </summary>
        private volatile bool lockCore = false;
        private bool isStartingFetch = false;

        // сохраненные в ядре карточки
        private SortableSearchableList<ImportantCard> savedInCoreImportantCards = new SortableSearchableList<ImportantCard>();

        // таблички
        private SortableSearchableList<DataGridView> importantTaskGrids = new SortableSearchableList<DataGridView>();
        /// <summary>
        /// The grids' shared data source. It stays bound to the list created with the core, and
        /// RunGetTasks edits that list through this source instead of swapping lists.
        /// </summary>
        private BindingSource mainSource = new BindingSource();
        /// <summary>
        /// Private; instances come only from GetInstance. The timer is created only when the sync
        /// period is positive, otherwise Timer stays null until SaveConfig saves a positive period.
        /// </summary>
        private ImportantCardCore(CoreConfig config)
            : base(config)
        {
            if (isTimerReady(config))
            {
                timer = new System.Windows.Forms.Timer();
                timer.Tick += new EventHandler(timer_Tick);
                this.Period = Decimal.ToInt32(config.PeriodicitySynch);
            }
            // Binds to the initial, empty list. Later fetches assign new lists to
            // savedInCoreImportantCards but never rebind mainSource, so grids see changes only
            // through RunGetTasks and RunRemoveTask.
            mainSource.DataSource = savedInCoreImportantCards;
            // false: only the list's contents changed, not the shape of its items.
            mainSource.ResetBindings(false);

        }


        public BindingSource MainSource
        {
            get { return this.mainSource; }
        }
        /// <summary>
        /// Grids register here to receive updates. An entry whose BeginInvoke throws is removed
        /// from this list automatically.
        /// </summary>
        public SortableSearchableList<DataGridView> ImportantTaskGrids
        {
            get { return this.importantTaskGrids; }
        }

        public System.Windows.Forms.Timer Timer
        {
            get { return this.timer; }
        }



        public Hashtable Map
        {
            // Returns a copy, so callers can read or change it without touching the map that a
            // running fetch clears and refills.
            get { return new Hashtable(this.cardUserInfoIdsByCardId); }
        }

        private static CoreConfig getConfig()
        {
            // The settings copied here are starting values. InitDefaultConfig and LoadConfig run
            // after them, so any value those calls set replaces the one copied here.
            CoreConfig config = new CoreConfig();
            config.AutoConnect = true;
            config.CallUpgrade = true;
            config.SavePassword = true;
            config.ShowFinishedTasks = true;
            config.IsLog = CyraVan.Properties.Settings.Default.LOGGING;
            config.Locale = CyraVan.Properties.Settings.Default.LANGUAGE;
            config.PeriodicitySynch = Decimal.ToInt32(CyraVan.Properties.Settings.Default.PERIOD);
            config.UserLogin = CyraVan.Properties.Settings.Default.APP_LOGIN;
            config.UserPassword = CyraVan.Properties.Settings.Default.APP_PASSWORD;
            config.BrowserPath = CyraVan.Properties.Settings.Default.BROWSER;

            config.WebServiceConfig = new WebServiceConfig();
            config.WebServiceConfig.Url = CyraVan.Properties.Settings.Default.APP_URL;
            config.WebServiceConfig.ProxyDomain = CyraVan.Properties.Settings.Default.DOMAIN;
            config.WebServiceConfig.ProxyHost = CyraVan.Properties.Settings.Default.PROXY_HOST;
            config.WebServiceConfig.ProxyLogin = CyraVan.Properties.Settings.Default.PROXY_LOGIN;
            config.WebServiceConfig.ProxyPassword = CyraVan.Properties.Settings.Default.PROXY_PASSWORD;
            config.WebServiceConfig.ProxyPort = Decimal.ToInt32(CyraVan.Properties.Settings.Default.PROXY_PORT);

            InitDefaultConfig(config);
            LoadConfig(config);
            WebHelpers.updateProxyAuthType(config);

            return config;
        }

        //статик метод для синглтона
        public static CoreIT GetInstance()
        {
            // The lock makes concurrent first calls create only one core; later calls just return
            // the stored instance.
            lock (locker)
            {
                if (CoreIT.core == null)
                {
                    CoreConfig config = getConfig();
                    if (config == null) throw new Exception("Config is null");
                    core = new ImportantCardCore(config);

                    ((ImportantCardCore)core).GetTasks();

                    // GetTasks has already run, so the first fetch starts at once instead of
                    // waiting a full period. Timer is non-null here because the constructor
                    // created it under the same period check.
                    if (((ImportantCardCore)core).isTimerReady(config)) ((ImportantCardCore)core).Timer.Start();

                }
                return core;
            }
        }


        public Command CommandValue
        {
            get { return this.commandValue; }
            set { this.commandValue = value; }
        }
        public bool IsBadConnection
        {
            get { return this.isBadConnection; }
            set { this.isBadConnection = value; }
        }

        /// <summary>
        /// Exposes the busy flag. Code that sets it must first wait for it to be false, as the
        /// methods here do, or it will run alongside another server call.
        /// </summary>
        public bool IsLock
        {
            get { return this.lockCore; }
            set { this.lockCore = value; }
        }

        /// <summary>
        /// Fetches the allowed card types under IsLock, stores them in allowCardTypes and returns
        /// them. If Connect or the query throws, the error is logged and the empty list created
        /// first is returned. Disconnect and the lock release run in either case.
        /// </summary>
        public List<allowCardType> GetAllowCardTypeList()
        {

            allowCardTypes = new List<allowCardType>();
            try
            {
                while (IsLock) Thread.Sleep(10);
                this.IsLock = true;

                this.Connect();

                allowCardTypes = GetAllowCardTypes();



            }
            catch (Exception exc)
            {
                WriteLog(exc.Message);
            }
            finally
            {
                this.Disconnect();
                this.IsLock = false;
            }

            return allowCardTypes;
        }

        // Получить все важные карточки
        public SortableSearchableList<ImportantCard> GetImportantTasks()
        {
            // Empties the stored list, then builds and returns a new one. The caller stores the
            // result. The list is replaced rather than cleared, because the old one may still be
            // posted to the grids.
            this.savedInCoreImportantCards = new SortableSearchableList<ImportantCard>();
            // Collects cards from all queries. It is returned even after an exception, so a
            // failure midway yields the cards gathered up to that point.
            SortableSearchableList<ImportantCard> cards = new SortableSearchableList<ImportantCard>();

            try
            {
                // With no service URL configured, nothing is queried; finally still calls
                // Disconnect.
                if (String.IsNullOrEmpty(this.config.WebServiceConfig.Url)) return cards;

                this.Connect();

                List<allowCardType> allowCardTypes = GetAllowCardTypes();
                Hashtable properties = new Hashtable();
                // First query: card-user records flagged important, loading only their card
                // reference.
                properties.Add("important", true);
                properties.Add("user.id", "currentOrSubstitutedUserId");


                List<String> views = new List<String>();
                views.Add("card");

                List<Entity> entities = LoadListEntity("wf$CardUserInfo", properties, views);

                // A null result ends the fetch with an empty list.
                if (entities == null) return new SortableSearchableList<ImportantCard>();

                // Отфильтровать карточки по доступным
                if (allowCardTypes != null && allowCardTypes.Count > 0 && entities.Count > 0)
                {
                    // ресурс
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));


                    // Ids of the referenced cards, used as the id filter for every later query.
                    List<UUID> ids = new List<UUID>();

                    // Cleared only when this branch runs. If no card types are allowed or no
                    // records came back, the map keeps its previous contents.
                    this.cardUserInfoIdsByCardId.Clear();

                    foreach (Entity entity in entities)
                    {
                        if (entity.Fields["card"] != null)
                        {
                            // Hashtable.Add on the next line throws on a repeated card id. The
                            // outer catch then ends the fetch with no cards, since none have been
                            // added yet.
                            ids.Add(new UUID(entity.Fields["card"].ToString()));

                            //запоминаем id карточки и id информации о карточке для дальнейшего формирования гиперссылки
                            this.cardUserInfoIdsByCardId.Add(entity.Fields["card"].ToString(), entity.Id);
                        }
                    }
                    //Обновить все задачи
                    properties = new Hashtable();
                    // This table is reused by every later query in this method; only the state
                    // filter is added and then removed.
                    properties.Add("id", ids);

                    List<string> states = new List<string>();

                    // The state filter applies to the task query only and is removed right after
                    // it.
                    if (!config.ShowFinishedTasks)
                    {
                        states.Add(",New,");
                        states.Add(",Assigned,");
                        states.Add(",InWork,");
                        states.Add(",InControl,");
                        states.Add(",NotCompleted,");
                        states.Add(",Refused,");
                        states.Add(",DelayedStart,");
                        properties.Add("state", states);
                    }



                    views = new List<String>();
                    views.Add("createDateTime");
                    views.Add("taskName");
                    views.Add("locState");
                    views.Add("currentActors$list");
                    views.Add("fullDescr");

                    entities = LoadListEntity(CoreConstants.TASK_METACLASS_NAME, properties, views);

                    if (entities == null) return new SortableSearchableList<ImportantCard>();

                    foreach (Entity entity in entities)
                    {
                        ImportantCard card = new ImportantCard();
                        card.Id = entity.Id;
                        // An empty-string field leaves CreateDate null. Any other value is cast to
                        // DateTime, and a value of another type throws InvalidCastException,
                        // ending the fetch in the catch below. The other fields are read with
                        // ToString, so a null field ends the fetch the same way.
                        if (!"".Equals(entity.Fields["createDateTime"])) card.CreateDate = String.Format(FORMAT_DATE, (DateTime)entity.Fields["createDateTime"]);
                        card.TaskName = entity.Fields["taskName"].ToString();
                        card.State = entity.Fields["locState"].ToString();
                        card.CurrentActor = entity.Fields["currentActors$list"].ToString();
                        card.Url = entity.Url;
                        card.Comment = entity.Fields["fullDescr"].ToString();
                        // Tasks get their kind from the add-in's localized resources; the other
                        // card types take it from the server.
                        card.Type = resources.GetString("taskType");
                        cards.Add(card);
                    }

                    //Обновить все документы
                    if (!config.ShowFinishedTasks) properties.Remove("state");

                    views = new List<String>();
                    views.Add("dateTime");
                    views.Add("description");
                    views.Add("locState");
                    views.Add("currentActors$list");
                    views.Add("comment");
                    views.Add("docKind$instance");

                    entities = LoadListEntity(CoreConstants.SIMPLE_DOC_METACLASS_NAME, properties, views);

                    // A null document result returns a new empty list, so the tasks already
                    // gathered in cards are dropped.
                    if (entities == null) return new SortableSearchableList<ImportantCard>();

                    foreach (Entity entity in entities)
                    {
                        ImportantCard card = new ImportantCard();
                        card.Id = entity.Id;
                        if (!"".Equals(entity.Fields["dateTime"])) card.CreateDate = String.Format(FORMAT_DATE, (DateTime)entity.Fields["dateTime"]);
                        card.TaskName = entity.Fields["description"].ToString();
                        card.State = entity.Fields["locState"].ToString();
                        card.CurrentActor = entity.Fields["currentActors$list"].ToString();
                        card.Url = entity.Url;
                        card.Comment = entity.Fields["comment"].ToString();
                        card.Type = entity.Fields["docKind$instance"].ToString();
                        cards.Add(card);
                    }

                    //Обновить все договора
                    entities = LoadListEntity(CoreConstants.CONTRACT_METACLASS_NAME, properties, views);

                    // Contracts are queried with the document views and read with the same field
                    // names. A null result here also drops the tasks and documents already
                    // gathered.
                    if (entities == null) return new SortableSearchableList<ImportantCard>();

                    foreach (Entity entity in entities)
                    {
                        ImportantCard card = new ImportantCard();
                        card.Id = entity.Id;
                        if (!"".Equals(entity.Fields["dateTime"])) card.CreateDate = String.Format(FORMAT_DATE, (DateTime)entity.Fields["dateTime"]);
                        card.TaskName = entity.Fields["description"].ToString();
                        card.State = entity.Fields["locState"].ToString();
                        card.CurrentActor = entity.Fields["currentActors$list"].ToString();
                        card.Url = entity.Url;
                        card.Comment = entity.Fields["comment"].ToString();
                        card.Type = entity.Fields["docKind$instance"].ToString();
                        cards.Add(card);
                    }

                    //Обновить все карточки других типов
                    views = new List<String>();
                    // Other card types read createTs and the card type name instead of the
                    // document fields, and get an empty Comment.
                    views.Add("createTs");
                    views.Add("description");
                    views.Add("locState");
                    views.Add("currentActors$list");
                    views.Add("cardType$typeName");


                    // Each allowed type not already covered by the three queries above gets its
                    // own query with the id filter.
                    foreach (allowCardType type in allowCardTypes)
                    {
                        // Matching is by name suffix, so any type whose name ends in $Task,
                        // $SimpleDoc or $Contract is skipped here.
                        if (!type.name.EndsWith("$Task") && !type.name.EndsWith("$SimpleDoc") &&
                            !type.name.EndsWith("$Contract"))
                        {



                            entities = LoadListEntity(type.name, properties, views);

                            // Unlike the three queries above, a null result here only skips this
                            // type and keeps the cards already gathered.
                            if (entities != null)
                            {

                                foreach (Entity entity in entities)
                                {
                                    ImportantCard card = new ImportantCard();
                                    card.Id = entity.Id;
                                    if (!"".Equals(entity.Fields["createTs"])) card.CreateDate = String.Format(FORMAT_DATE, (DateTime)entity.Fields["createTs"]);
                                    card.TaskName = entity.Fields["description"].ToString();
                                    card.State = entity.Fields["locState"].ToString();
                                    card.CurrentActor = entity.Fields["currentActors$list"].ToString();
                                    card.Url = entity.Url;
                                    card.Comment = "";
                                    card.Type = entity.Fields["cardType$typeName"].ToString();
                                    cards.Add(card);
                                }
                            }
                        }
                    }



                }
            }
            //иначе плохое соединение и ошибку еще не показывали
            catch (Exception exc)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);

                // Every failure is logged, but the dialog appears only once, because
                // isBadConnection stays set until SaveConfig clears it.
                if (!isBadConnection)
                {
                    ErrorMessegeHelper.showWSErrorMessage(exc);
                    isBadConnection = true;
                }
            }
            finally
            {
                // Also runs on the early returns above, including the one taken before Connect was
                // called.
                this.Disconnect();
            }
            return cards;
        }

        /** Достать сохраненные в ядре карточки */
        public SortableSearchableList<ImportantCard> GetSavedInCoreImportantCards()
        {
            // Returns the live field. GetImportantTasks empties it at the start of a fetch and
            // GoGetTasks replaces it at the end, so a call made during a fetch sees an empty list.
            return this.savedInCoreImportantCards;
        }

        /// <summary>
        /// Clears the important mark on the server. Exceptions are not caught here and reach the
        /// caller, but Disconnect still runs and IsLock is released.
        /// </summary>
        public void RemoveImportantTask(ImportantCard card, String cardUserInfoId)
        {
            try
            {
                while (IsLock) Thread.Sleep(10);
                this.IsLock = true;

                this.Connect();

                Hashtable properties = new Hashtable();
                properties.Add("important", false);

                // Only the card-user record changes on the server; the card itself is not touched.
                this.SaveEntity("wf$CardUserInfo", cardUserInfoId, properties);

                // Removes the card from the current stored list. The grids' list behind mainSource
                // is changed separately, by RunRemoveTask on each grid's UI thread.
                savedInCoreImportantCards.Remove(card);

                RunRemoveTaskDelegate runRemoveTask = new RunRemoveTaskDelegate(RunRemoveTask);
                SortableSearchableList<DataGridView> failedGrids = new SortableSearchableList<DataGridView>();
                foreach (DataGridView grid in ImportantTaskGrids)
                {
                    try
                    {
                        // BeginInvoke queues the removal on the grid's UI thread and returns at
                        // once. It throws when the grid's handle is missing or disposed, and such
                        // grids are dropped.
                        grid.BeginInvoke(runRemoveTask, card);
                    }
                    catch (Exception exc)
                    {
                        ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                        ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);

                        failedGrids.Add(grid);
                    }
                }

                // Grids are removed after the loop because changing ImportantTaskGrids while
                // enumerating it would break the foreach.
                foreach (DataGridView grid in failedGrids)
                {
                    ImportantTaskGrids.Remove(grid);
                }


            }
            finally
            {
                this.Disconnect();
                this.IsLock = false;
            }
        }


        public void LoadConfig()
        {
            LoadConfig(this.config);
            // Logging is taken from application settings after the config loads, so that setting
            // wins over the loaded value.
            this.config.IsLog = CyraVan.Properties.Settings.Default.LOGGING;
        }

        public void SaveConfig()
        {
            SaveConfig(this.config);
            // A newly saved config gets a fresh chance to report a connection error.
            isBadConnection = false;
            CyraVan.Properties.Settings.Default.PERIOD = this.config.PeriodicitySynch;
            CyraVan.Properties.Settings.Default.LOGGING = this.config.IsLog;
            CyraVan.Properties.Settings.Default.Save();

            // Stopped first. When the new period is zero or less, the timer stays stopped and only
            // the immediate fetch below runs.
            if (timer != null) timer.Stop();
            GetTasks();

            if (isTimerReady(this.config))
            {
                // Created here when the core started with a non-positive period. Tick is
                // subscribed only when the timer is created, so an existing timer never gets a
                // second handler.
                if (timer == null)
                {
                    timer = new System.Windows.Forms.Timer();
                    timer.Tick += new EventHandler(timer_Tick);
                }
                this.Period = Decimal.ToInt32(this.config.PeriodicitySynch);

                timer.Start();
            }
            commandValue.execute();
        }

        /// <summary>
        /// Uploads a file with a multipart POST to the service's dispatch endpoint under the
        /// current session. It reads the response body as a file descriptor id, then opens a server
        /// screen in the browser that attaches that descriptor. Errors are logged, not thrown, and
        /// the session ends with Logout rather than Disconnect.
        /// </summary>
        public void addFileInDocument(String name, byte[] data)
        {
            try
            {
                while (IsLock) Thread.Sleep(10);
                this.IsLock = true;

                // The early return still runs finally, so Logout happens and IsLock is released
                // even when the connection fails.
                if (!Connect())
                {
                    WriteLog("Don't connectet to server");
                    return;
                }

                String dispatchURL = config.WebServiceConfig.Url + "/dispatch/wsfuc?s=" + sessionId;
                Dictionary<String, Object> files = new Dictionary<String, Object>();
                files.Add(name, data);
                HttpWebResponse webResponse = WebHelpers.MultipartFormDataPost(config.WebServiceConfig, dispatchURL, "Reminder", files);
                String fileDescriptorId;
                // The whole response body is taken as it stands as the descriptor id and appended
                // to the URL below.
                using (StreamReader r = new StreamReader(webResponse.GetResponseStream()))
                    fileDescriptorId = r.ReadToEnd();
                webResponse.Close();
                String url = config.WebServiceConfig.Url + "/open?screen=addFileInDocument&params=fileDescriptor:core$FileDescriptor-" + fileDescriptorId;
                OpenUrlSimple(url);
            }
            catch (Exception exc)
            {
                WriteLog(exc.Message);
            }
            finally
            {
                this.Logout();
                this.IsLock = false;
            }
            // Runs after the lock is released, including after a logged error.
            ClearMemory();
        }

        /// <summary>
        /// Opens the configured service URL as it stands.
        /// </summary>
        public void OpenPrisalio()
        {
            String desiredUrl = config.WebServiceConfig.Url;
            OpenUrlSimple(desiredUrl);
        }



        /// <summary>
        /// Same timer as the Timer property; null while no positive period has been configured.
        /// </summary>
        public System.Windows.Forms.Timer getTimer()
        {
            return this.timer;
        }

        /// <summary>
        /// Windows Forms timer ticks arrive on the UI thread, so the fetch is handed to a
        /// background thread to keep the UI responsive.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            GetTasks();
        }

        private void GetTasks()
        {
            // isStartingFetch covers only the thread start and is cleared right after. Overlapping
            // fetches are kept apart by IsLock in GoGetTasks.
            if (isStartingFetch) return;
            isStartingFetch = true;

            try
            {
                // A background thread does not keep the process alive on exit.
                new Thread(new ThreadStart(GoGetTasks))
                {
                    IsBackground = true
                }.Start();

                ClearMemory();
            }
            catch (Exception exc)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);
            }
            finally
            {
                isStartingFetch = false;
            }
        }

        private void GoGetTasks()
        {

            try
            {
                // Waits for any server call in progress. The flag then stays taken through the
                // fetch and the posting of the result to the grids.
                while (IsLock)
                    Thread.Sleep(10);

                this.IsLock = true;

                // GetImportantTasks empties the field first and this assignment stores the result,
                // so between the two the field holds an empty list.
                savedInCoreImportantCards = GetImportantTasks();

                // Posts the new list while the lock is still held; the grids apply it later on
                // their own threads.
                updateImportantCardsPane();
            }
            catch (Exception exc)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);
            }
            finally
            {
                this.IsLock = false;
            }
        }

        /// <summary>
        /// Posts RunGetTasks with the current stored list to each registered grid's UI thread.
        /// Grids whose BeginInvoke throws, such as disposed ones, are logged and removed after the
        /// loop.
        /// </summary>
        public void updateImportantCardsPane()
        {

            RunGetTasksDelegate runGetTasks = new RunGetTasksDelegate(RunGetTasks);
            SortableSearchableList<DataGridView> failedGrids = new SortableSearchableList<DataGridView>();

            foreach (DataGridView grid in ImportantTaskGrids)
            {
                try
                {
                    grid.BeginInvoke(runGetTasks, savedInCoreImportantCards);
                }
                catch (Exception exc)
                {
                    ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                    ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);

                    failedGrids.Add(grid);
                }
            }

            foreach (DataGridView grid in failedGrids)
            {
                ImportantTaskGrids.Remove(grid);
            }
        }

        public int Period
        {
            // Minutes, derived from the millisecond interval by integer division: an Interval of
            // 300000 gives 5, and 90000 gives 1. Both accessors throw NullReferenceException while
            // timer is null.
            get { return timer.Interval / 60000; }
            // A period of 5 becomes 60 * 1000 * 5 = 300000 ms. The product is int arithmetic, so
            // values above 35791 overflow, and the timer rejects an interval of zero or less.
            set { timer.Interval = 60 * 1000 * value; }
        }

        /// <summary>
        /// A zero or negative period means no running timer: the constructor skips creating it and
        /// SaveConfig leaves it stopped.
        /// </summary>
        public bool isTimerReady(CoreConfig config)
        {
            return config.PeriodicitySynch > 0;
        }

        /// <summary>
        /// Signatures of the methods marshalled to the grids' UI threads with BeginInvoke.
        /// </summary>
        delegate void RunGetTasksDelegate(SortableSearchableList<ImportantCard> newTasks);
        delegate void RunRemoveTaskDelegate(ImportantCard currentImportantCard);

        /// <summary>
        /// Brings mainSource in line with newTasks on a grid's UI thread, matching cards with
        /// ImportantCard.Equals. Example: shown [A, B] and new [B, C] removes A and appends C,
        /// giving [B, C]. A card that is equal by Equals keeps the shown instance even if fields
        /// outside Equals changed. It runs once per registered grid, but all grids share
        /// mainSource, so later runs find nothing to change.
        /// </summary>
        private void RunGetTasks(SortableSearchableList<ImportantCard> newTasks)
        {
            try
            {
                List<ImportantCard> missingCards = new List<ImportantCard>();

                // Removals are collected first, because removing from mainSource while enumerating
                // it would break the enumeration.
                foreach (ImportantCard card in mainSource)
                {
                    if (!newTasks.Contains(card)) missingCards.Add(card);
                }
                foreach (ImportantCard card in missingCards)
                {
                    mainSource.Remove(card);
                }

                foreach (ImportantCard card in newTasks)
                {
                    // New cards are appended at the end, so the order follows when each card first
                    // appeared, not the server's order.
                    if (!mainSource.Contains(card)) mainSource.Add(card);
                }
            }
            catch (Exception exc)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Removes one card from mainSource on a grid's UI thread. A null card is ignored, and
        /// errors are only logged.
        /// </summary>
        private void RunRemoveTask(ImportantCard currentImportantCard)
        {
            try
            {
                if (currentImportantCard != null)
                {
                    mainSource.Remove(currentImportantCard);
                }
            }
            catch (Exception exc)
            {
                ReminderCore.CoreIT.WriteLog("ERROR:" + exc.Message);

                ReminderCore.CoreIT.WriteLog("STACK TRACE:" + exc.StackTrace);
            }
        }
    }
}
