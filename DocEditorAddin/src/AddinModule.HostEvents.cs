/*
 * Connects the add-in to Word and Excel: it builds the ribbon tab and the command bar, reacts to
 * document and workbook open, create, activate, change and close events, and runs the commands
 * that create server cards or send the current file. Opening, creating or switching to an item
 * resets the create buttons according to whether something is active. It then enables the status
 * buttons from per-item flags that the core reloads on a worker thread. The worker threads started
 * here end by posting a numbered message through SendMessage, and AddinModule_OnSendMessage then
 * updates the buttons, runs the deferred send check or ends the process. Lock keeps one send or
 * create action from starting while another runs, and eventParameters carries a queued save's
 * document and ids to the message handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using DocEditorAddin.utils;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using ReminderCore;
using System.Globalization;
using ReminderCore.thesis;
using ReminderCore.utils;

namespace DocEditorAddin
{
    public partial class AddinModule
    {
        /// <summary>
        /// Ribbon and command-bar buttons come in pairs that call the same action methods: ribbon 1
        /// with bar 1, ribbon 3 with bar 2, ribbon 2 with bar 3, 4 with 4, 5 with 5, ribbon 9 with
        /// bar 8, ribbon 7 with bar 6, and ribbon 8 with bar 7. Ribbon 6 (compare) has no partner.
        /// A change to the enable or visibility rules for one button usually needs the same change
        /// on its partner.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton3;
        private AddinExpress.MSO.ADXCommandBar adxCommandBar;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton1;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton3;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton4;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton5;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton4;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton5;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton6;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator1;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton7;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton6;
        private System.Windows.Forms.ImageList imageList32png;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton8;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator3;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton7;
        private System.Windows.Forms.ImageList imageList16png2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton9;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton8;
        /// <summary>
        /// Raises the Word events handled in this file; InitializeComponent attaches its handlers,
        /// and the Excel counterpart adxExcelEvents is declared in AddinModule.cs.
        /// </summary>
        public AddinExpress.MSO.ADXWordAppEvents adxWordEvents;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;

        // Required designer variable.
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates every control inside the components container, attaches the Word and Excel event
        /// handlers and applies localized text from the AddinModule resources; button click
        /// handlers are attached in the constructor instead. The order of the Controls.Add calls
        /// sets the button order in the ribbon group and on the command bar. Each Image value is an
        /// index into imageList32png for ribbon buttons or imageList16png2 for command-bar buttons,
        /// so inserting or reordering image keys shifts the icons. The tab, group, command bar and
        /// module are all declared for both Word and Excel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxWordEvents = new AddinExpress.MSO.ADXWordAppEvents(this.components);
            this.adxRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton8 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList32png = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonSeparator3 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton9 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator1 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator2 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonButton6 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton7 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.adxCommandBar = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxCommandBarButton7 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageList16png2 = new System.Windows.Forms.ImageList(this.components);
            this.adxCommandBarButton4 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton5 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton8 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton3 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton6 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            // 
            // adxWordEvents
            // 
            this.adxWordEvents.DocumentBeforeClose += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.adxWordEvents_DocumentBeforeClose);
            this.adxWordEvents.DocumentChange += new System.EventHandler(this.adxWordEvents_DocumentChange);
            this.adxWordEvents.DocumentOpen += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxWordEvents_DocumentOpen);
            this.adxWordEvents.NewDocument += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxWordEvents_NewDocument);
            this.adxWordEvents.Quit += new System.EventHandler(this.adxWordEvents_Quit);

            // 
            // adxRibbonTab
            // 
            resources.ApplyResources(this.adxRibbonTab, "adxRibbonTab");
            this.adxRibbonTab.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab.Id = "adxRibbonTab_924982f0cbd14a0a9f71959d2b577547";
            this.adxRibbonTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton8);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonSeparator3);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton4);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton5);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton9);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonSeparator1);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton3);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonSeparator2);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton6);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton7);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_3cd0af36edd1460c96b241f430db0366";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            // 
            // adxRibbonButton8
            // 
            resources.ApplyResources(this.adxRibbonButton8, "adxRibbonButton8");
            this.adxRibbonButton8.Id = "adxRibbonButton_d0f37458ff804a64a7275482c737d9d1";
            this.adxRibbonButton8.Image = 2;
            this.adxRibbonButton8.ImageList = this.imageList32png;
            this.adxRibbonButton8.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton8.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton8.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // imageList32png
            // 
            this.imageList32png.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32png.ImageStream")));
            this.imageList32png.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32png.Images.SetKeyName(0, "barcode28.png");
            this.imageList32png.Images.SetKeyName(1, "my2.png");
            this.imageList32png.Images.SetKeyName(2, "tezismainB.png");
            this.imageList32png.Images.SetKeyName(3, "createDoc32.png");
            this.imageList32png.Images.SetKeyName(4, "createTask32.png");
            this.imageList32png.Images.SetKeyName(5, "createC32.png");
            this.imageList32png.Images.SetKeyName(6, "saveA32.png");
            this.imageList32png.Images.SetKeyName(7, "saveV32.png");
            this.imageList32png.Images.SetKeyName(8, "setting32.png");
            this.imageList32png.Images.SetKeyName(9, "compare32.png");
            // 
            // adxRibbonSeparator3
            // 
            this.adxRibbonSeparator3.Id = "adxRibbonSeparator_2d338bef8f9c468baca3f09c9675d5a1";
            this.adxRibbonSeparator3.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            // 
            // adxRibbonButton4
            // 
            resources.ApplyResources(this.adxRibbonButton4, "adxRibbonButton4");
            this.adxRibbonButton4.Id = "adxRibbonButton_da5710e486c049adbd46647f47290636";
            this.adxRibbonButton4.Image = 4;
            this.adxRibbonButton4.ImageList = this.imageList32png;
            this.adxRibbonButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton4.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonButton5
            // 
            resources.ApplyResources(this.adxRibbonButton5, "adxRibbonButton5");
            this.adxRibbonButton5.Id = "adxRibbonButton_21ef9890a29342bcbf4d2e9b9e1bbe76";
            this.adxRibbonButton5.Image = 3;
            this.adxRibbonButton5.ImageList = this.imageList32png;
            this.adxRibbonButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton5.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonButton9
            // 
            resources.ApplyResources(this.adxRibbonButton9, "adxRibbonButton9");
            this.adxRibbonButton9.Id = "adxRibbonButton_07a7ebd25b79433383bf55298d171a83";
            this.adxRibbonButton9.Image = 5;
            this.adxRibbonButton9.ImageList = this.imageList32png;
            this.adxRibbonButton9.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton9.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton9.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonSeparator1
            // 
            this.adxRibbonSeparator1.Id = "adxRibbonSeparator_57f67b019b9b4db2a2071eb1848fc5f7";
            this.adxRibbonSeparator1.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            // 
            // adxRibbonButton1
            // 
            resources.ApplyResources(this.adxRibbonButton1, "adxRibbonButton1");
            this.adxRibbonButton1.Id = "adxRibbonButton_6c18532971e34914937ab053270ba352";
            this.adxRibbonButton1.Image = 7;
            this.adxRibbonButton1.ImageList = this.imageList32png;
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonButton3
            // 
            resources.ApplyResources(this.adxRibbonButton3, "adxRibbonButton3");
            this.adxRibbonButton3.Id = "adxRibbonButton_e78b21017e5a41e38c773a3dfd383e79";
            this.adxRibbonButton3.Image = 6;
            this.adxRibbonButton3.ImageList = this.imageList32png;
            this.adxRibbonButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton3.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonSeparator2
            // 
            this.adxRibbonSeparator2.Id = "adxRibbonSeparator_228f184ad5c2447b982ed9fb9f73e68b";
            this.adxRibbonSeparator2.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            // 
            // adxRibbonButton6
            // 
            resources.ApplyResources(this.adxRibbonButton6, "adxRibbonButton6");
            this.adxRibbonButton6.Id = "adxRibbonButton_1e3e392bbe754ce9a869ae313a1c40ba";
            this.adxRibbonButton6.Image = 9;
            this.adxRibbonButton6.ImageList = this.imageList32png;
            this.adxRibbonButton6.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton6.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton6.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonButton2
            // 
            resources.ApplyResources(this.adxRibbonButton2, "adxRibbonButton2");
            this.adxRibbonButton2.Id = "adxRibbonButton_780e7152304f47d2be1ff4f147fda844";
            this.adxRibbonButton2.Image = 8;
            this.adxRibbonButton2.ImageList = this.imageList32png;
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton2.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxRibbonButton7
            // 
            resources.ApplyResources(this.adxRibbonButton7, "adxRibbonButton7");
            this.adxRibbonButton7.Id = "adxRibbonButton_3b1b4f75bec34636984cfbe6dc9d293c";
            this.adxRibbonButton7.Image = 0;
            this.adxRibbonButton7.ImageList = this.imageList32png;
            this.adxRibbonButton7.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton7.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.adxrWord | AddinExpress.MSO.ADXRibbons.adxrExcel)));
            this.adxRibbonButton7.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxrcLarge;
            // 
            // adxExcelEvents
            // 
            this.adxExcelEvents.NewWorkbook += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_NewWorkbook);
            this.adxExcelEvents.WorkbookOpen += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_WorkbookOpen);
            this.adxExcelEvents.WorkbookActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_WorkbookActivate);
            this.adxExcelEvents.WorkbookBeforeClose += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.adxExcelEvents_WorkbookBeforeClose);
            this.adxExcelEvents.WindowDeactivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowDeactivate);
            // 
            // adxCommandBar
            // 
            resources.ApplyResources(this.adxCommandBar, "adxCommandBar");
            this.adxCommandBar.CommandBarTag = "16b28457-f2a1-49d9-ba90-5a27b4c1c78c";
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton7);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton4);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton5);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton8);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton1);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton2);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton3);
            this.adxCommandBar.Controls.Add(this.adxCommandBarButton6);
            this.adxCommandBar.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord;
            this.adxCommandBar.UpdateCounter = 28;
            // 
            // adxCommandBarButton7
            // 
            resources.ApplyResources(this.adxCommandBarButton7, "adxCommandBarButton7");
            this.adxCommandBarButton7.ControlTag = "616505e3-5050-4f31-bfc9-1f66e1e87a43";
            this.adxCommandBarButton7.Image = 3;
            this.adxCommandBarButton7.ImageList = this.imageList16png2;
            this.adxCommandBarButton7.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton7.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton7.UpdateCounter = 10;
            // 
            // imageList16png2
            // 
            this.imageList16png2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16png2.ImageStream")));
            this.imageList16png2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16png2.Images.SetKeyName(0, "createDoc16.png");
            this.imageList16png2.Images.SetKeyName(1, "createTask16.png");
            this.imageList16png2.Images.SetKeyName(2, "barcode16.png");
            this.imageList16png2.Images.SetKeyName(3, "prisalioMainSt.png");
            this.imageList16png2.Images.SetKeyName(4, "setting16.png");
            this.imageList16png2.Images.SetKeyName(5, "saveA16.png");
            this.imageList16png2.Images.SetKeyName(6, "saveV16.png");
            this.imageList16png2.Images.SetKeyName(7, "createC16.png");
            this.imageList16png2.Images.SetKeyName(8, "compare16.png");
            // 
            // adxCommandBarButton4
            // 
            resources.ApplyResources(this.adxCommandBarButton4, "adxCommandBarButton4");
            this.adxCommandBarButton4.ControlTag = "0948dfbc-d53a-4fc1-883f-0859157aa898";
            this.adxCommandBarButton4.Image = 1;
            this.adxCommandBarButton4.ImageList = this.imageList16png2;
            this.adxCommandBarButton4.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton4.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton4.UpdateCounter = 37;
            // 
            // adxCommandBarButton5
            // 
            resources.ApplyResources(this.adxCommandBarButton5, "adxCommandBarButton5");
            this.adxCommandBarButton5.ControlTag = "3a6229de-74a3-4fe4-a6b0-89042cd21f32";
            this.adxCommandBarButton5.Image = 0;
            this.adxCommandBarButton5.ImageList = this.imageList16png2;
            this.adxCommandBarButton5.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton5.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton5.UpdateCounter = 30;
            // 
            // adxCommandBarButton8
            // 
            resources.ApplyResources(this.adxCommandBarButton8, "adxCommandBarButton8");
            this.adxCommandBarButton8.ControlTag = "2813a626-ad10-4d2f-8fcc-75cd2f90dde3";
            this.adxCommandBarButton8.Image = 7;
            this.adxCommandBarButton8.ImageList = this.imageList16png2;
            this.adxCommandBarButton8.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton8.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton8.UpdateCounter = 16;
            // 
            // adxCommandBarButton1
            // 
            resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
            this.adxCommandBarButton1.ControlTag = "281541c7-73e1-417f-862d-3437fb2f5f4d";
            this.adxCommandBarButton1.Image = 6;
            this.adxCommandBarButton1.ImageList = this.imageList16png2;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton1.UpdateCounter = 44;
            // 
            // adxCommandBarButton2
            // 
            resources.ApplyResources(this.adxCommandBarButton2, "adxCommandBarButton2");
            this.adxCommandBarButton2.ControlTag = "17676b5c-73e0-4538-b0fd-795f034dcc94";
            this.adxCommandBarButton2.Image = 5;
            this.adxCommandBarButton2.ImageList = this.imageList16png2;
            this.adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Black;
            this.adxCommandBarButton2.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton2.UpdateCounter = 29;
            // 
            // adxCommandBarButton3
            // 
            resources.ApplyResources(this.adxCommandBarButton3, "adxCommandBarButton3");
            this.adxCommandBarButton3.ControlTag = "b0ae4d31-79e2-457f-8e57-5bf0c2e464f5";
            this.adxCommandBarButton3.Image = 4;
            this.adxCommandBarButton3.ImageList = this.imageList16png2;
            this.adxCommandBarButton3.ImageTransparentColor = System.Drawing.Color.White;
            this.adxCommandBarButton3.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton3.UpdateCounter = 26;
            // 
            // adxCommandBarButton6
            // 
            resources.ApplyResources(this.adxCommandBarButton6, "adxCommandBarButton6");
            this.adxCommandBarButton6.ControlTag = "10257abe-702a-41d7-b792-52a8c7b70513";
            this.adxCommandBarButton6.Image = 2;
            this.adxCommandBarButton6.ImageList = this.imageList16png2;
            this.adxCommandBarButton6.ImageTransparentColor = System.Drawing.Color.Maroon;
            this.adxCommandBarButton6.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.adxCommandBarButton6.UpdateCounter = 17;
            // 
            // AddinModule
            // 
            resources.ApplyResources(this, "$this");
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord)));
        }

        /// <summary>
        /// Returns the container object.
        /// </summary>
        /// <returns>
        /// Container object.
        /// </returns>
        public override System.ComponentModel.IContainer GetContainer()
        {
            // Creates the container on first use when InitializeComponent has not set it yet, so
            // callers never receive null.
            if (components == null)
                components = new System.ComponentModel.Container();

            return components;
        }

        /// <summary>
        /// Adds the add-in to the COM Add-Ins list.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            // Runs during COM registration of the assembly because of the ComRegisterFunction
            // attribute, and hands the type to the library's registration routine.
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// Removes the add-in from the COM Add-Ins list.
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            // Unregistration counterpart, triggered by the ComUnregisterFunction attribute.
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            // Adds nothing to the base behaviour.
            base.UninstallControls();
        }

        /// <summary>
        /// The one and only Addin.AddinModule object.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get
            {
                // The as-cast yields null instead of throwing when the running module is not an
                // AddinModule.
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Null whenever the host is not Excel, because the as-cast fails quietly; most methods
        /// below test WordApp first and treat the other branch as Excel.
        /// </summary>
        public Excel._Application ExcelApp
        {
            get
            {
                return HostApplication as Excel._Application;
            }
        }

        /// <summary>
        /// A non-null value is what selects the Word branch throughout this class.
        /// </summary>
        public Word._Application WordApp
        {
            get
            {
                return HostApplication as Word._Application;
            }
        }

        /// <summary>
        /// Reapplies localized text to every ribbon and command-bar control once InitializeConfig
        /// has switched the thread culture. ApplyResources picks the resource set for the current
        /// UI culture, so running it before the switch would keep the old language. It mirrors the
        /// ApplyResources calls in InitializeComponent, so a new control with localized text needs
        /// a line in both places.
        /// </summary>
        private void UpdateCulture()
        {
            // A fresh manager is needed here because the one in InitializeComponent is local to
            // that method.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));

            resources.ApplyResources(this.adxRibbonTab, "adxRibbonTab");
            resources.ApplyResources(this.adxRibbonGroup1, "adxRibbonGroup1");
            resources.ApplyResources(this.adxRibbonButton8, "adxRibbonButton8");
            resources.ApplyResources(this.adxRibbonButton4, "adxRibbonButton4");
            resources.ApplyResources(this.adxRibbonButton5, "adxRibbonButton5");
            resources.ApplyResources(this.adxRibbonButton9, "adxRibbonButton9");
            resources.ApplyResources(this.adxRibbonButton1, "adxRibbonButton1");
            resources.ApplyResources(this.adxRibbonButton3, "adxRibbonButton3");
            resources.ApplyResources(this.adxRibbonButton6, "adxRibbonButton6");
            resources.ApplyResources(this.adxRibbonButton2, "adxRibbonButton2");
            resources.ApplyResources(this.adxRibbonButton7, "adxRibbonButton7");
            resources.ApplyResources(this.adxCommandBar, "adxCommandBar");
            resources.ApplyResources(this.adxCommandBarButton7, "adxCommandBarButton7");
            resources.ApplyResources(this.adxCommandBarButton4, "adxCommandBarButton4");
            resources.ApplyResources(this.adxCommandBarButton5, "adxCommandBarButton5");
            resources.ApplyResources(this.adxCommandBarButton8, "adxCommandBarButton8");
            resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
            resources.ApplyResources(this.adxCommandBarButton2, "adxCommandBarButton2");
            resources.ApplyResources(this.adxCommandBarButton3, "adxCommandBarButton3");
            resources.ApplyResources(this.adxCommandBarButton6, "adxCommandBarButton6");
            // The "$this" prefix addresses the resources of the module itself rather than of a
            // control.
            resources.ApplyResources(this, "$this");
        }

        /// <summary>
        /// Creates the core singleton from the stored settings and hands it the button-refresh
        /// command. In Excel, the thread's cultures are switched to the Office UI language before the
        /// resources are reapplied. A failure is only logged, which leaves core null.
        /// </summary>
        private void InitializeConfig()
        {
            // Nothing here rethrows, so AddinModule_AddinStartupComplete still goes on to
            // initSslProtocols and initOnStartup when the core could not be built.
            try
            {
                Core.WriteLog("InitializeConfig started");
                // The same static getConfig is called again later from a worker thread by
                // parallelUpdateButtonsVisible.
                CoreConfig coreConfig = getConfig();

                core = (DocEditorCore)DocEditorCore.GetInstance(coreConfig);
                // The command's execute runs parallelUpdateButtonsVisible, which lets the core ask
                // for the create buttons' visibility to be recomputed.
                core.CommandValue = new ButtonsCommand(this);
                // The chained assignment gives both CurrentUICulture and CurrentCulture the LCID
                // that Office reports for its UI language; for example, 1033 yields en-US. In Word
                // both cultures are left as they are.
                if (ExcelApp != null)
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = new CultureInfo(ExcelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI));
                // Runs for both hosts and after any culture switch, so the texts follow whatever
                // UI culture the thread now has.
                UpdateCulture();
                Core.WriteLog("InitializeConfig finished");
            }
            catch (Exception e)
            {
                // Only the message and stack trace are logged; the user sees no dialog.
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        // ReSharper disable once InconsistentNaming
        private static CoreConfig getConfig()
        {
            // Static, so the static parallelUpdateButtonsVisible can call it from its worker
            // thread without a module instance.
            Core.WriteLog("getConfig started");
            // The three connection flags are always true, while logging, locale, credentials,
            // proxy and server address come from the application settings.
            CoreConfig coreConfig = new CoreConfig
            {
                AutoConnect = true,
                CallUpgrade = true,
                SavePassword = true,
                IsLog = Properties.Settings.Default.LOGGING,
                Locale = Properties.Settings.Default.LANGUAGE,
                UserLogin = Properties.Settings.Default.APP_LOGIN,
                UserPassword = Properties.Settings.Default.APP_PASSWORD,
                WebServiceConfig = new WebServiceConfig()
            };
            coreConfig.WebServiceConfig.Url = Properties.Settings.Default.APP_URL;
            coreConfig.WebServiceConfig.ProxyDomain = Properties.Settings.Default.DOMAIN;
            coreConfig.WebServiceConfig.ProxyHost = Properties.Settings.Default.PROXY_HOST;
            coreConfig.WebServiceConfig.ProxyLogin = Properties.Settings.Default.PROXY_LOGIN;
            coreConfig.WebServiceConfig.ProxyPassword = Properties.Settings.Default.PROXY_PASSWORD;
            coreConfig.WebServiceConfig.ProxyPort = (int)Properties.Settings.Default.PROXY_PORT;
            coreConfig.BrowserPath = "";
            // The order is kept as defaults first, then LoadConfig, then updateProxyAuthType on
            // the resulting config.
            Core.InitDefaultConfig(coreConfig);
            Core.LoadConfig(coreConfig);
            WebHelpers.updateProxyAuthType(coreConfig);
            Core.WriteLog("getConfig finished");
            return coreConfig;
        }

        /// <summary>
        /// Enables the task, document and contract create buttons on both the ribbon and the
        /// command bar only when the host has an active document or workbook. When nothing is
        /// active, or when any exception occurs, it disables them. Whether these buttons are
        /// visible at all is decided separately by updateButtonsVisible.
        /// </summary>
        private void initCreateButtons()
        {
            Core.WriteLog("initCreateButtons started");
            bool isEnabled = true;
            Word.Document doc = null;
            Excel.Workbook workbook = null;
            try
            {
                // Only the running host is asked, so in Word the workbook stays null and in Excel
                // the document stays null; both null means nothing is open.
                if (WordApp != null)
                {
                    doc = getActiveDocument();
                }
                else if (ExcelApp != null)
                {
                    workbook = getActiveWorkbook();
                }

                if (doc == null && workbook == null) isEnabled = false;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                isEnabled = false;
                Core.WriteLog("initCreateButtons error");
            }
            finally
            {
                // ReleaseComObject drops the add-in's reference through this wrapper, so the check
                // leaves no extra hold on the document or workbook.
                if (doc != null && Marshal.IsComObject(doc)) Marshal.ReleaseComObject(doc);
                if (workbook != null && Marshal.IsComObject(workbook)) Marshal.ReleaseComObject(workbook);
            }

            // The states are applied after finally, so they are set even when the lookup threw.
            this.adxCommandBarButton4.Enabled = isEnabled;
            this.adxCommandBarButton5.Enabled = isEnabled;
            this.adxCommandBarButton8.Enabled = isEnabled;

            this.adxRibbonButton4.Enabled = isEnabled;
            this.adxRibbonButton5.Enabled = isEnabled;
            this.adxRibbonButton9.Enabled = isEnabled;
            Core.WriteLog("initCreateButtons finished");
        }

        /// <summary>
        /// InitializeConfig creates core and switches culture first. initSslProtocols then sets
        /// ServicePointManager.SecurityProtocol before initOnStartup starts the worker that fetches
        /// the allowed card types. Old log files are removed before any of this.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            Core.RemoveOldLogFiles();
            InitializeConfig();
            initSslProtocols();
            initOnStartup();
        }

        /// <summary>
        /// Puts the buttons into a start state. The create buttons stay off until a document event
        /// runs initCreateButtons. Compare and barcode are shown only in Word. Every status button
        /// stays off until setFieldsEnabled receives real statuses. The visibility of the create
        /// buttons is filled in later, when the worker started by parallelUpdateButtonsVisible
        /// posts BUTTONS_VISIBLE_EVENT.
        /// </summary>
        private void initOnStartup()
        {
            try
            {
                Core.WriteLog("initOnStartup Started");

                this.adxCommandBarButton4.Enabled = false;
                this.adxCommandBarButton5.Enabled = false;
                this.adxCommandBarButton8.Enabled = false;

                this.adxRibbonButton4.Enabled = false;
                this.adxRibbonButton5.Enabled = false;
                this.adxRibbonButton9.Enabled = false;

                parallelUpdateButtonsVisible();

                // ChooseVersion and addBarcode return at once without WordApp, so these buttons
                // are hidden in Excel; the command bar has no compare button to hide.
                this.adxRibbonButton6.Visible = WordApp != null;
                this.adxRibbonButton7.Visible = WordApp != null;
                this.adxCommandBarButton6.Visible = WordApp != null;

                // With a null id the status lookup is skipped, and every status button ends up
                // disabled.
                setFieldsEnabled(false, null);
                Core.WriteLog("initOnStartup Finished");
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Only logs; no cleanup of core or of temporary folders happens here.
        /// </summary>
        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            Core.WriteLog("AddinModule_AddinFinalize Started");
            Core.WriteLog("AddinModule_AddinFinalize Finished");
        }

        /// <summary>
        /// Takes the active item of whichever host is running and resolves its name through
        /// GetDocName, then releases both wrappers. In Word the Excel side stays null because
        /// ExcelApp is null, so doc ?? workbook picks the item that exists.
        /// </summary>
        private string GetActiveDocName()
        {
            Word.Document doc = (WordApp != null) ? getActiveDocument() : null;
            Excel.Workbook workbook = (ExcelApp != null) ? getActiveWorkbook() : null;
            string name = GetDocName(doc ?? (object)workbook);
            if (doc != null && Marshal.IsComObject(doc)) Marshal.ReleaseComObject(doc);
            if (workbook != null && Marshal.IsComObject(workbook)) Marshal.ReleaseComObject(workbook);
            return name;
        }

        /// <summary>
        /// Returns the item's Name, falling back to the attachment id and then the card id when the
        /// name is null or empty. For example, a null name with a null attachment id and card id
        /// "C1" returns "C1". The running host decides the cast, so a workbook passed while Word is
        /// the host raises InvalidCastException.
        /// </summary>
        private string GetDocName(Object doc)
        {
            Core.WriteLog("GetDocName Started");
            string name;
            string attachId;
            string cardId;
            if (WordApp != null)
            {
                attachId = DocEditorCore.GetAttachId((Word.Document)doc);
                cardId = DocEditorCore.GetCardId((Word.Document)doc);
                name = ((doc == null) ? null : ((Word.Document)doc).Name);
            }
            else
            {
                attachId = DocEditorCore.GetAttachId((Excel.Workbook)doc);
                cardId = DocEditorCore.GetCardId((Excel.Workbook)doc);
                name = ((doc == null) ? null : ((Excel.Workbook)doc).Name);
            }

            // The resulting name is the key under which the core keeps its editable flags
            // (UpdateFileGlobalEditableById and GetGlobalEditableById).
            if (name == null || name.Equals(""))
            {
                name = (attachId != null && !attachId.Equals("")) ? attachId : cardId;
            }
            Core.WriteLog("GetDocName finished");
            return name;
        }


        /// <summary>
        /// Runs the Word send check for a save that saveDoc queued through SAVE_WORD_EVENT. Lock is
        /// held so that saveDoc and the user commands return at once while it runs. The finally
        /// also clears Lock on the early return for a null attachment id, so documents known only
        /// by a card id are not sent here.
        /// </summary>
        private void CheckDoc(Word.Document doc, string cardId, string attachId, bool doNotAskVisible)
        {
            Lock = true;
            try
            {
                if (attachId == null)
                {
                    return;
                }
                WordSaveHandler.CheckDoc(doc, attachId, doNotAskVisible, WordSaveHandler.SendMode.N);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
            finally
            {
                Lock = false;
            }
        }

        /// <summary>
        /// Excel counterpart of CheckDoc, reached through SAVE_EXCEL_EVENT; the Word SendMode enum
        /// is reused for the Excel handler.
        /// </summary>
        private void CheckExcel(Excel.Workbook workbook, string cardId, string attachId, bool doNotAskVisible)
        {
            Lock = true;
            try
            {
                if (attachId == null)
                {
                    return;
                }
                ExcelSaveHandler.CheckExcel(workbook, attachId, doNotAskVisible, WordSaveHandler.SendMode.N);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
            finally
            {
                Lock = false;
            }
        }

        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SaveAsCurrentVersion();
        }

        private void adxRibbonButton2_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Only an OK from the properties dialog starts a status reload for all editable items;
            // the buttons update once the worker posts BUTTONS_ENABLED_EVENT.
            if (new PropertyForm().ShowDialog() == DialogResult.OK)
            {
                reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
            }
        }

        private void adxRibbonButton3_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SaveAsNewAttachment();
        }

        /// <summary>
        /// Handler for WordSaveHandler.AfterUiSaveEvent, attached in the constructor. The statuses
        /// for the ids are reloaded synchronously before isAddAttachOVersionEnabled is asked, and
        /// the active document rather than doc is passed on to saveDoc.
        /// </summary>
        private void wsh_AfterUiSaveEvent(Word.Document doc, String cardId, String attachId, Boolean isRetryAfterError)
        {
            Core.WriteLog("wsh_AfterUiSaveEvent Started");
            core.ReloadThesisStatus(cardId, attachId);
            if (core.isAddAttachOVersionEnabled(cardId, attachId)) saveDoc(getActiveDocument(), cardId, attachId);
            Core.WriteLog("wsh_AfterUiSaveEvent finished");
        }

        /// <summary>
        /// Same flow as wsh_AfterUiSaveEvent, but it passes the document supplied by the event.
        /// </summary>
        private void wsh_AfterSaveEvent(Word.Document doc, String cardId, String attachId, Boolean isRetryAfterError)
        {
            Core.WriteLog("wsh_AfterSaveEvent Started");
            core.ReloadThesisStatus(cardId, attachId);
            if (core.isAddAttachOVersionEnabled(cardId, attachId)) saveDoc(doc, cardId, attachId);
            Core.WriteLog("wsh_AfterSaveEvent finished");
        }

        /// <summary>
        /// Autosave events are subscribed but do nothing, so they never queue a send.
        /// </summary>
        private void wsh_AfterAutoSaveEvent(Word.Document doc, String cardId, String attachId, Boolean isRetryAfterError)
        {
        }

        /// <summary>
        /// Excel version of wsh_AfterUiSaveEvent; it also passes the active workbook rather than
        /// the event's workbook.
        /// </summary>
        private void esh_AfterUiSaveEvent(Excel.Workbook workbook, String cardId, String attachId, Boolean isRetryAfterError)
        {
            Core.WriteLog("esh_AfterUiSaveEvent Started");
            core.ReloadThesisStatus(cardId, attachId);
            if (core.isAddAttachOVersionEnabled(cardId, attachId)) saveExcel(getActiveWorkbook(), cardId, attachId);
            Core.WriteLog("esh_AfterUiSaveEvent finished");
        }

        /// <summary>
        /// Passes the workbook supplied by the event, as wsh_AfterSaveEvent does for Word.
        /// </summary>
        private void esh_AfterSaveEvent(Excel.Workbook workbook, String cardId, String attachId, Boolean isRetryAfterError)
        {
            Core.WriteLog("esh_AfterSaveEvent Started");
            core.ReloadThesisStatus(cardId, attachId);
            if (core.isAddAttachOVersionEnabled(cardId, attachId)) saveExcel(workbook, cardId, attachId);
            Core.WriteLog("esh_AfterSaveEvent Finished");
        }

        /// <summary>
        /// Like its Word counterpart, an empty autosave handler, so Excel autosaves queue nothing.
        /// </summary>
        private void esh_AfterAutoSaveEvent(Excel.Workbook workbook, String cardId, String attachId, Boolean isRetryAfterError)
        {
        }

        /// <summary>
        /// Reads a built-in document property through late binding. BuiltInDocumentProperties comes
        /// back as a plain object, so Item(name) and then Value are fetched with InvokeMember. The
        /// value is returned through ToString, so a date comes back in the current culture's
        /// format, which Convert.ToDateTime in the callers parses with the same culture. An unknown
        /// property name or a null value makes the reflection call or ToString throw to the caller.
        /// </summary>
        private static string getWordDocumentPropertyValue(Word.Document document, string propertyName)
        {
            Core.WriteLog("getWordDocumentPropertyValue Started");
            Object docProperties = document.BuiltInDocumentProperties;
            Type typeDocProperties = docProperties.GetType();
            Object docProp =
                typeDocProperties.InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, docProperties,
                    new Object[] { propertyName });
            Type typeDocProp = docProp.GetType();
            Object returnVal = typeDocProp.InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null,
                docProp, new Object[] { });
            Core.WriteLog("getWordDocumentPropertyValue finished");
            return returnVal.ToString();
        }

        /// <summary>
        /// Sends the active item through CheckDoc or CheckExcel with SendMode.F. The status reload
        /// starts a worker thread and returns at once, so the enabled check below sees the button
        /// states from the last completed refresh. If either button is disabled, a warning is shown
        /// and nothing is sent, unless WordSaveHandler.isBeforeClose marks a close in progress.
        /// </summary>
        private void SaveAsCurrentVersion()
        {
            reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
            if (this.adxRibbonButton1.Enabled == false || this.adxCommandBarButton1.Enabled == false)
            {
                if(!WordSaveHandler.isBeforeClose)
                {
                    ComponentResourceManager cmgResources = new ComponentResourceManager(typeof(AddinModule));
                    MessageBox.Show(null, cmgResources.GetString("warning_CantAddVersion"),
                                    cmgResources.GetString("dialogWindowCaption"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                return;
            }
            // With neither host present there is nothing to send, and a held Lock means another
            // send or create action is still running.
            if (Lock || (WordApp == null && ExcelApp == null)) return;

            try
            {
                if (WordApp != null)
                {
                    Lock = true;
                    WordSaveHandler.CheckDoc(getActiveDocument(), false, WordSaveHandler.SendMode.F);
                    Lock = false;
                }
                else
                {
                    Lock = true;
                    ExcelSaveHandler.CheckExcel(getActiveWorkbook(), false, WordSaveHandler.SendMode.F);
                    Lock = false;
                }
                Core.ClearMemory();
            }
            catch (Exception e)
            {
                // The Lock = false after the check is skipped when the check throws, so the guard
                // is reset here instead.
                Lock = false;
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sends the active item. With an attachment id it goes through CheckDoc or CheckExcel in
        /// SendMode.T; otherwise it is handled by card id, and the statuses are reloaded
        /// afterwards. The early returns for a missing item happen before Lock is set, so they
        /// leave it false.
        /// </summary>
        private void SaveAsNewAttachment()
        {
            if (Lock || (WordApp == null && ExcelApp == null)) return;
            
            try
            {
                if (WordApp != null)
                {
                    Word.Document doc = getActiveDocument();
                    if (doc == null) return;
                    Lock = true;
                    string attachId = DocEditorCore.GetAttachId(doc);
                    if (!string.IsNullOrEmpty(attachId))
                    {
                        WordSaveHandler.CheckDoc(doc, false, WordSaveHandler.SendMode.T);
                    }
                    else
                    {
                        WordSaveHandler.CheckDocByCardId(doc);
                        reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
                    }
                    Lock = false;
                }
                else
                {
                    Excel.Workbook workbook = getActiveWorkbook();
                    if (workbook == null) return;
                    Lock = true;
                    string attachId = DocEditorCore.GetAttachId(workbook);
                    if (!string.IsNullOrEmpty(attachId))
                    {
                        ExcelSaveHandler.CheckExcel(workbook, false, WordSaveHandler.SendMode.T);
                    }
                    else
                    {
                        ExcelSaveHandler.CheckExcelByCardId(workbook);
                        reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
                    }
                    Lock = false;
                }
                Core.ClearMemory();
            }
            catch (Exception e)
            {
                Lock = false;
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Creates a task, contract or simple document on the server with the given Word document
        /// or workbook attached. It refuses items that were never saved to a file and read-only
        /// items with unsaved changes. It then saves any pending changes, copies the file into the
        /// temp folder and uploads the copy's bytes if they fit within core.GetMaxFileSize(). The
        /// copy is deleted in finally whatever the outcome.
        /// </summary>
        private void CreateEntity(Object obj, CoreConstants.CardTypes cardType)
        {
            if (obj == null) return;
            Word.Document doc = obj is Word.Document ? (Word.Document)obj : null;
            Excel.Workbook workbook = obj is Excel.Workbook ? (Excel.Workbook)obj : null;
            // When obj is not a Word document it is taken to be a workbook.
            String name = doc == null ? workbook.Name : doc.Name;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            if (doc != null)
            {
                // A never-saved item has a FullName that is not a file on disk, so File.Exists
                // fails and creation stops with error_NeedSave.
                if (!System.IO.File.Exists(doc.FullName))
                {
                    MessageBox.Show(null, resources.GetString("error_NeedSave"),
                       resources.GetString("dialogWindowCaption"),
                       MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
                // A read-only item with edits cannot be saved in place, so it is refused; a
                // read-only item without edits passes.
                if (doc.ReadOnly && !doc.Saved)
                {
                    MessageBox.Show(null, resources.GetString("error_ReadOnlyNeedSave"),
                       resources.GetString("dialogWindowCaption"),
                       MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            if (workbook != null)
            {
                if (!System.IO.File.Exists(workbook.FullName))
                {
                    MessageBox.Show(null, resources.GetString("error_NeedSave"),
                       resources.GetString("dialogWindowCaption"),
                       MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
                if (workbook.ReadOnly && !workbook.Saved)
                {
                    MessageBox.Show(null, resources.GetString("error_ReadOnlyNeedSave"),
                       resources.GetString("dialogWindowCaption"),
                       MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            // Lock is set only after validation. An exception from Save or File.Copy below leaves
            // this method with Lock still true, and the outer CreateEntity clears it in its catch.
            Lock = true;

            string pathOriginalFile = doc != null ? doc.FullName : workbook.FullName;
            if (doc != null)
            {
                if (!doc.Saved) doc.Save();
            }
            else if (!workbook.Saved)
            {
                if (!workbook.Saved) workbook.Save();
            }
            // For example, a workbook named Budget.xlsx is copied to the temp folder as
            // Budget.xlsx.temp. The read-only attribute is removed first so that an existing file
            // of that name can be overwritten.
            String path = System.IO.Path.GetTempPath() + (doc != null ? doc.Name : workbook.Name) + ".temp";
            FileAttributeHelper.removeReadOnlyAttr(path);
            System.IO.File.Copy(pathOriginalFile, path, true);

            System.IO.FileStream fs = null;
            bool error = false;
            try
            {
                // For example, with a maximum of 10485760 bytes, a copy of 11000000 bytes only
                // produces the too-big warning, and no card is created.
                Int64 maxFileSize = core.GetMaxFileSize();
                Int64 fileSize = new System.IO.FileInfo(path).Length;
                if (fileSize > maxFileSize)
                {
                    MessageBox.Show
                    (
                        resources.GetString(doc != null ? "tooBigWordAttachments" : "tooBigExcelAttachments"),
                        resources.GetString("dialogWindowCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1
                    );
                }
                else
                {
                    fs = System.IO.File.OpenRead(path);
                    bool created = false;
                    byte[] content = new byte[fs.Length];
                    fs.Read(content, 0, content.Length);
                    Hashtable attachments = new Hashtable();
                    // The single attachment is keyed by "*" followed by the name, for example
                    // "*Report.docx", with the whole file as its value.
                    attachments.Add("*" + name, content);

                    // A card type outside these three cases leaves created false, which leads to
                    // the creation error below.
                    switch (cardType)
                    {
                        case CoreConstants.CardTypes.TASK:
                            created = core.CreateTask(attachments);
                            break;
                        case CoreConstants.CardTypes.CONTRACT:
                            created = core.CreateContract(attachments);
                            break;
                        case CoreConstants.CardTypes.SIMPLE_DOCUMENT:
                            created = core.CreateDocument(attachments);
                            break;
                    }


                    if (!created)
                    {
                        // The key includes the enum name, so CardTypes.TASK looks up
                        // error_FailedCreate_TASK.
                        MessageBox.Show(null, resources.GetString("error_FailedCreate_" + cardType),
                           resources.GetString("dialogWindowCaption"),
                           MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        error = true;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(null, resources.GetString("error_FailedCreate_" + cardType),
                           resources.GetString("dialogWindowCaption"),
                           MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
                error = true;
            }
            finally
            {
                // The stream is closed before the temp copy is deleted, because File.Delete fails
                // on a file that this process still holds open.
                if (fs != null) fs.Close();
                FileAttributeHelper.removeReadOnlyAttr(path);
                System.IO.File.Delete(path);
            }
            // Reached on the normal path, including the size warning and a failed create, so Lock
            // is cleared for all of them.
            Core.ClearMemory();
            Lock = false;
        }

        /// <summary>
        /// Entry point for the create buttons. It returns at once while Lock is held and otherwise
        /// passes the active document or workbook to the overload above. Any exception that escapes
        /// is shown as the creation error, and the Lock that the overload may have left set is
        /// reset.
        /// </summary>
        private void CreateEntity(CoreConstants.CardTypes cardType)
        {
            if (Lock || (WordApp == null && ExcelApp == null)) return;
            try
            {
                if (WordApp != null) CreateEntity(getActiveDocument(), cardType);
                else CreateEntity(getActiveWorkbook(), cardType);
            }
            catch (Exception e)
            {
                Lock = false;
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("error_FailedCreate_" + cardType),
                           resources.GetString("dialogWindowCaption"),
                           MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Only logs; the last-document case is handled in adxWordEvents_DocumentBeforeClose.
        /// </summary>
        private void adxWordEvents_Quit(object sender, System.EventArgs e)
        {
            Core.WriteLog("adxWordEvents_Quit started");
            Core.WriteLog("adxWordEvents_Quit finished");
        }

        /// <summary>
        /// Runs before Word closes a document and uses the active document as the one closing. When
        /// that document has an attachment id, it sets isBeforeClose and deletes the folder of
        /// versions downloaded by ChooseVersion. When at most one document remains open, it starts
        /// a thread that waits two seconds and then posts KILL_PROCESS.
        /// </summary>
        private void adxWordEvents_DocumentBeforeClose(object sender, AddinExpress.MSO.ADXHostBeforeActionEventArgs e)
        {
            Core.WriteLog("adxWordEvents_DocumentBeforeClose started");
            try
            {
                if (WordApp == null) return;
                Word.Document doc = getActiveDocument();
                if (doc != null && !String.IsNullOrEmpty(DocEditorCore.GetAttachId(doc)))
                {
                    // DocumentChange clears this again, so the flag only lasts until Word switches
                    // to or opens another document.
                    WordSaveHandler.isBeforeClose = true;
                    // Удаление временно созданных файлов
                    try
                    {
                        // Deletes the whole version folder recursively, and the cleared path is
                        // then passed to the next WaitingForm. When documentsPath is already
                        // empty, Directory.Delete throws ArgumentException, which the inner catch
                        // only logs.
                        Directory.Delete(documentsPath, true);
                        documentsPath = "";
                    }
                    catch (Exception error)
                    {
                        Core.WriteLog("ERROR:" + error.Message);
                        Core.WriteLog("STACK TRACE:" + error.StackTrace);
                        Core.WriteLog("adxWordEvents_DocumentBeforeClose error inner");
                    }
                }
                // Forces garbage collection so that COM wrappers still pointing at the closing
                // document are finalized.
                OnDocumentClosed();

                // The closing document is still counted at this point, so a count of one or less
                // means it is the last one.
                if (WordApp.Documents.Count <= 1)
                {
                    ThreadStart threadStart = delegate
                    {
                        // The delay gives Word time to finish closing before the KILL_PROCESS
                        // branch checks the window count and visibility.
                        Thread.Sleep(2000);
                        ADXAddinModule.CurrentInstance.SendMessage(KILL_PROCESS, System.IntPtr.Zero, System.IntPtr.Zero);

                    };
                    new Thread(threadStart).Start();
                }
            }
            catch (Exception error)
            {
                Core.WriteLog("ERROR:" + error.Message);
                Core.WriteLog("STACK TRACE:" + error.StackTrace);
                Core.WriteLog("adxWordEvents_DocumentBeforeClose error");
            }
            Core.WriteLog("adxWordEvents_DocumentBeforeClose finished");
        }

        /// <summary>
        /// Handles a Word document being opened or created. It resets the create buttons, turns off
        /// the status buttons, then decides whether the document counts as editable. A document
        /// with an attachment or card id that is not read-only and is saved under a path (FullName
        /// contains a backslash) is flagged editable, and its statuses are reloaded on a worker
        /// thread. Any other document is flagged not editable. The finally releases the wrapper,
        /// including on the early return from the inner catch.
        /// </summary>
        private void DocumentOpen()
        {
            Core.WriteLog("DocumentOpen started");
            if (WordApp == null) return;
            Word.Document doc = getActiveDocument();
            if (doc == null) return;
            try
            {
                try
                {
                    initCreateButtons();
                    setFieldsEnabled(false, null);
                }
                catch (Exception e)
                {
                    Core.WriteLog("ERROR:" + e.Message);
                    Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    return;
                }

                String attachId = DocEditorCore.GetAttachId(doc);
                String cardId = DocEditorCore.GetCardId(doc);
                String docName = GetActiveDocName();

                if ((!String.IsNullOrEmpty(attachId) || !String.IsNullOrEmpty(cardId)) && !doc.ReadOnly && doc.FullName != null && doc.FullName.Contains("\\"))
                {
                    Core.UpdateFileGlobalEditableById(docName, true);
                    reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
                    // For Word 2003 ("11.0"), the add-in saves by itself when the AutoRecover
                    // interval has already passed since the last save. For example, a SaveInterval
                    // of 10 minutes gives a threshold of 600 seconds; a last save 12 minutes ago
                    // gives 720 >= 600, so the document is saved. A SaveInterval of 0 turns this
                    // off.
                    if ("11.0".Equals(WordApp.Version))
                    {
                        // Both times are turned into milliseconds by dividing ticks by
                        // TicksPerMillisecond, and the difference is divided by 1000 to get
                        // seconds.
                        long nowMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        long lastSaveMs = Convert.ToDateTime(getWordDocumentPropertyValue(doc, "Last Save Time")).Ticks / TimeSpan.TicksPerMillisecond;
                        if (!doc.ReadOnly && WordApp.Options.SaveInterval != 0 && ((nowMs - lastSaveMs)/1000) >= WordApp.Options.SaveInterval * 60) doc.Save();
                    }

                }
                else
                {
                    // Flagging the name as not editable keeps it out of
                    // reloadThesisButtonsStatusesAndUpdateButtonsEnabled.
                    Core.UpdateFileGlobalEditableById(docName, false);
                    setFieldsEnabled(false, null);
                }
            }
            finally
            {
                if (doc != null && Marshal.IsComObject(doc)) Marshal.ReleaseComObject(doc);
            }
            Core.WriteLog("DocumentOpen finished");
        }

        /// <summary>
        /// Makes the same editable decision as DocumentOpen when Word's active document changes.
        /// When the core already holds statuses for the document's id, the worker reload is skipped
        /// and the buttons are set directly from those cached statuses.
        /// </summary>
        private void DocumentChange()
        {
            Core.WriteLog("DocumentChange started");
            if (WordApp == null)
            {
                Core.WriteLog("DocumentChange finished WordApp is null ");
                return;
            }
            // Clearing the flag here limits the warning suppression in SaveAsCurrentVersion to the
            // window between DocumentBeforeClose and the next change.
            WordSaveHandler.isBeforeClose = false;
            Word.Document doc = getActiveDocument();
            if (doc == null)
            {
                Core.WriteLog("DocumentChange finished doc is null ");
                return;
            }
            try
            {
                try
                {
                    initCreateButtons();
                    setFieldsEnabled(false, null);
                }
                catch (Exception e)
                {
                    Core.WriteLog("ERROR:" + e.Message);
                    Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    return;
                }

                String attachId = DocEditorCore.GetAttachId(doc);
                String cardId = DocEditorCore.GetCardId(doc);
                String docName = GetActiveDocName();

                if ((!String.IsNullOrEmpty(attachId) || !String.IsNullOrEmpty(cardId)) && !doc.ReadOnly && doc.FullName != null && doc.FullName.Contains("\\"))
                {
                    Core.UpdateFileGlobalEditableById(docName, true);
                    // The cache key is the attachment id, or the card id when there is none; for
                    // example, a null attachment id with card id "C7" looks up "C7".
                    if (core.GetStatuses(string.IsNullOrEmpty(attachId) ? cardId : attachId) == null)
                    {
                        reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
                    }
                    else
                    {
                        setFieldsEnabled(true, string.IsNullOrEmpty(attachId) ? cardId : attachId);
                    }

                    if ("11.0".Equals(WordApp.Version))
                    {
                        long nowMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        long lastSaveMs = Convert.ToDateTime(getWordDocumentPropertyValue(doc, "Last Save Time")).Ticks / TimeSpan.TicksPerMillisecond;
                        if (!doc.ReadOnly && WordApp.Options.SaveInterval != 0 &&((nowMs - lastSaveMs)/1000) >= WordApp.Options.SaveInterval*60) doc.Save();
                    }

                }
                else
                {
                    Core.UpdateFileGlobalEditableById(docName, false);
                    setFieldsEnabled(false, null);
                }
            }
            finally
            {
                if (doc != null && Marshal.IsComObject(doc)) Marshal.ReleaseComObject(doc);
            }
            Core.WriteLog("DocumentChange finished");
        }

        /// <summary>
        /// Exceptions are logged and stop here, so none propagate out of the event handler.
        /// </summary>
        private void adxWordEvents_DocumentOpen(object sender, object hostObj)
        {
            try
            {
                DocumentOpen();
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Excel counterpart of DocumentOpen and DocumentChange, with the same editable rule.
        /// isReloadStatuses true, passed from WorkbookActivate, always starts the worker reload.
        /// With false, the reload starts only when no statuses are cached for the workbook's id.
        /// Excel has no AutoRecover save step.
        /// </summary>
        private void ExcelOpen(bool isReloadStatuses)
        {
            Core.WriteLog("ExcelOpen Started");
            if (ExcelApp == null) return;
            Excel.Workbook workbook = getActiveWorkbook();
            if (workbook == null) return;
            try
            {
                initCreateButtons();
                setFieldsEnabled(false, null);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                return;
            }

            string attachId = DocEditorCore.GetAttachId(workbook);
            string cardId = DocEditorCore.GetCardId(workbook);
            string docName = GetActiveDocName();
            if ((!string.IsNullOrEmpty(attachId) || !string.IsNullOrEmpty(cardId)) && !workbook.ReadOnly && workbook.FullName != null && workbook.FullName.Contains("\\"))
            {
                Core.UpdateFileGlobalEditableById(docName, true);
                // When a reload is skipped, setFieldsEnabled uses the cached statuses at once
                // instead of waiting for BUTTONS_ENABLED_EVENT.
                if (isReloadStatuses || core.GetStatuses(string.IsNullOrEmpty(attachId) ? cardId : attachId) == null)
                {
                    reloadThesisButtonsStatusesAndUpdateButtonsEnabled();
                }
                else
                {
                    setFieldsEnabled(true, string.IsNullOrEmpty(attachId) ? cardId : attachId);
                }
            }
            else
            {
                Core.UpdateFileGlobalEditableById(docName, false);
                setFieldsEnabled(false, null);
            }
            Core.WriteLog("ExcelOpen Finished");

        }

        /// <summary>
        /// Opening a workbook uses cached statuses when they exist.
        /// </summary>
        private void adxExcelEvents_WorkbookOpen(object sender, object hostObj)
        {
            try
            {
                ExcelOpen(false);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// A new document takes the same path as an opened one; until it is saved its FullName has
        /// no backslash, so it is flagged not editable.
        /// </summary>
        private void adxWordEvents_NewDocument(object sender, object hostObj)
        {
            try
            {
                DocumentOpen();
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// A new workbook is handled like an opened one and, being unsaved, is flagged not
        /// editable.
        /// </summary>
        private void adxExcelEvents_NewWorkbook(object sender, object hostObj)
        {
            try
            {
                ExcelOpen(false);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Exceptions are logged only, as in the other Word handlers.
        /// </summary>
        private void adxWordEvents_DocumentChange(object sender, System.EventArgs e)
        {
            try
            {
                DocumentChange();
            }
            catch (Exception er)
            {
                Core.WriteLog("ERROR:" + er.Message);
                Core.WriteLog("STACK TRACE:" + er.StackTrace);
            }
        }

        /// <summary>
        /// Activation forces a fresh status reload, unlike opening or creating a workbook.
        /// </summary>
        private void adxExcelEvents_WorkbookActivate(object sender, object hostObj)
        {
            try
            {
                ExcelOpen(true);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Sets ExcelSaveHandler.isBeforeClose, runs the garbage-collection passes and, when at
        /// most one workbook is open, schedules the same delayed KILL_PROCESS check as the Word
        /// handler.
        /// </summary>
        private void adxExcelEvents_WorkbookBeforeClose(object sender, ADXHostBeforeActionEventArgs e)
        {
            Core.WriteLog("adxExcelEvents_WorkbookBeforeClose Started");
            ExcelSaveHandler.isBeforeClose = true;
            OnDocumentClosed();

            if (ExcelApp.Workbooks.Count <= 1)
            {
                ThreadStart threadStart = delegate
                {
                    Thread.Sleep(2000);
                    ADXAddinModule.CurrentInstance.SendMessage(KILL_PROCESS, System.IntPtr.Zero, System.IntPtr.Zero);

                };
                new Thread(threadStart).Start();
            }
            Core.WriteLog("adxExcelEvents_WorkbookBeforeClose finished");
        }

        /// <summary>
        /// Subscribed, but it only logs.
        /// </summary>
        private void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            Core.WriteLog("adxExcelEvents_WindowDeactivate Started");
            Core.WriteLog("adxExcelEvents_WindowDeactivate finished");
        }

        /// <summary>
        /// Refreshes statuses for every open document or workbook that the core has flagged
        /// editable. The ids are read on the calling thread, so the worker never touches the host's
        /// document objects. The worker then reloads each pair through core.ReloadThesisStatus and
        /// posts BUTTONS_ENABLED_EVENT. The message handler applies the statuses of whichever item
        /// is active at that moment. The method returns before any reload finishes.
        /// </summary>
        protected void reloadThesisButtonsStatusesAndUpdateButtonsEnabled()
        {
            Core.WriteLog("reloadThesisButtonsStatusesAndUpdateButtonsEnabled Started");
            Dictionary<string, string[]> documents = new Dictionary<string, string[]>();
            if (WordApp != null)
            {
                foreach (Word.Document document in WordApp.Documents)
                {
                    string name = GetDocName(document);
                    // Only names flagged editable by DocumentOpen, DocumentChange or ExcelOpen are
                    // reloaded; other items keep the statuses they had.
                    if (name != null && Core.GetGlobalEditableById(name))
                    {
                        // Index 0 holds the card id and index 1 the attachment id, matching the
                        // argument order of ReloadThesisStatus in the worker.
                        documents.Add(name, new[] { DocEditorCore.GetCardId(document), DocEditorCore.GetAttachId(document) });
                    }
                }
            }
            else
            {
                foreach (Excel.Workbook workbook in ExcelApp.Workbooks)
                {
                    string name = GetDocName(workbook);
                    if (name != null && Core.GetGlobalEditableById(name))
                    {
                        documents.Add(name, new[] { DocEditorCore.GetCardId(workbook), DocEditorCore.GetAttachId(workbook) });
                    }
                }
            }
            // The closure captures documents after it is fully built, and the worker only reads
            // it.
            ThreadStart threadStart = delegate
            {
                string[] ids;
                foreach (var docName in documents.Keys)
                {
                    documents.TryGetValue(docName, out ids);
                    core.ReloadThesisStatus(ids[0], ids[1]);
                }
                // Posted even when documents is empty, so the buttons are still recomputed for the
                // active item.
                ADXAddinModule.CurrentInstance.SendMessage(BUTTONS_ENABLED_EVENT, System.IntPtr.Zero, System.IntPtr.Zero);

            };
            new Thread(threadStart).Start();
            Core.WriteLog("reloadThesisButtonsStatusesAndUpdateButtonsEnabled Finished");

        }

        /// <summary>
        /// Sets the status-dependent buttons from the core's cached flags for one id. A button is
        /// enabled only when enabled is true and its flag is present and true; a null id, missing
        /// statuses or a missing key all count as false. For example, enabled true with
        /// {ADD_ATTACH: true, COMPARE: false} turns on only ribbon 3 and bar 2. The version flag
        /// drives ribbon 1 and bar 1, QR drives ribbon 7 and bar 6, and COMPARE drives ribbon 6.
        /// </summary>
        private void setFieldsEnabled(bool enabled, string attachOrCardId)
        {
            Core.WriteLog("setFieldsEnabled started");
            try
            {
                // With logging on, the arguments and the stack trace are logged, so the log shows
                // which event changed the buttons.
                if (core.Config.IsLog)
                {
                    Core.WriteLog(string.Format("setFieldsEnabled({0}, {1})", enabled, attachOrCardId != null ? attachOrCardId : "null"));
                    Core.LogStackTrace();
                }
                bool qrCode = false, compare = false, addAttach = false, addAttachVersionEnabled = false;
                if (attachOrCardId != null)
                {
                    Dictionary<string, bool> statuses = core.GetStatuses(attachOrCardId);
                    if (statuses != null)
                    {
                        qrCode = (statuses.ContainsKey(Core.QR_CODE) ? statuses[Core.QR_CODE] : false);
                        compare = (statuses.ContainsKey(Core.COMPARE) ? statuses[Core.COMPARE] : false);
                        addAttach = (statuses.ContainsKey(Core.ADD_ATTACH) ? statuses[Core.ADD_ATTACH] : false);
                        addAttachVersionEnabled = (statuses.ContainsKey(Core.ADD_ATTACH_VERSION) ? statuses[Core.ADD_ATTACH_VERSION] : false);
                    }
                }

                adxCommandBarButton1.Enabled = enabled && addAttachVersionEnabled;
                adxCommandBarButton2.Enabled = enabled && addAttach;
                adxCommandBarButton6.Enabled = enabled && qrCode;

                // The ribbon buttons go through setEnabled, so a failure on one does not skip the
                // rest, while a failure on a command-bar button above jumps to the catch.
                setEnabled(adxRibbonButton1, enabled && addAttachVersionEnabled);
                setEnabled(adxRibbonButton3, enabled && addAttach);
                setEnabled(adxRibbonButton6, enabled && compare);
                setEnabled(adxRibbonButton7, enabled && qrCode);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
            Core.WriteLog("setFieldsEnabled finished");
        }

        /// <summary>
        /// Queues a send check after a Word save. It returns while Lock is held, which includes the
        /// time CheckDoc itself runs, and when Word has no documents. Outside Word 2003 it asks
        /// WordBasic whether the save was an autosave and ignores autosaves. In Word 2003 an
        /// elapsed AutoRecover interval leads to a save instead of a queued send. Otherwise
        /// SAVE_WORD_EVENT is posted, and CheckDoc runs from AddinModule_OnSendMessage.
        /// </summary>
        private void saveDoc(Word.Document doc, string cardId, string attachId)
        {
            if (Lock || (WordApp == null) || (WordApp != null && WordApp.Documents.Count == 0)) return;
            try
            {
                if (!"11.0".Equals(WordApp.Version))
                {
                    try
                    {
                        // IsAutosaveEvent is read through late binding on the WordBasic object. If
                        // the query fails, the error is logged and the save is treated as a normal
                        // one.
                        Object isAutosaveEvent = WordApp.WordBasic.GetType().InvokeMember(
                        "IsAutosaveEvent",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        WordApp.WordBasic,
                        null);
                        if (int.Parse(isAutosaveEvent.ToString()) == 1/*AutoSave*/)
                        {
                            return;
                        }

                    }
                    catch (Exception error)
                    {
                        Core.WriteLog("ERROR: " + error.Message);
                    }
                }
                else
                {
                    long nowMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    long lastSaveMs = Convert.ToDateTime(getWordDocumentPropertyValue(doc, "Last Save Time")).Ticks / TimeSpan.TicksPerMillisecond;
                    // Same threshold as in DocumentOpen; here the save ends the method without
                    // queuing a send.
                    if (!doc.ReadOnly && WordApp.Options.SaveInterval != 0 && ((nowMs - lastSaveMs) / 1000) >= WordApp.Options.SaveInterval * 60) { doc.Save(); return; }                   
                }

                // The message carries no data, so the document and ids travel in eventParameters
                // under fixed keys that the SAVE_WORD_EVENT branch reads and then clears.
                eventParameters.Add("doc", doc);
                eventParameters.Add("cardId", cardId);
                eventParameters.Add("attachId", attachId);

                ADXAddinModule.CurrentInstance.SendMessage(SAVE_WORD_EVENT, System.IntPtr.Zero, System.IntPtr.Zero);
            }
            catch (Exception e)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Excel counterpart of saveDoc, with the same Lock and empty-host checks and no autosave
        /// filter.
        /// </summary>
        private void saveExcel(Excel.Workbook workbook, string cardId, string attachId)
        {
            if (Lock || (ExcelApp == null) || (ExcelApp != null && ExcelApp.Workbooks.Count == 0)) return;
            try
            {               
                eventParameters.Add("workbook", workbook);
                eventParameters.Add("cardId", cardId);
                eventParameters.Add("attachId", attachId);

                ADXAddinModule.CurrentInstance.SendMessage(SAVE_EXCEL_EVENT, System.IntPtr.Zero, System.IntPtr.Zero);
            }
            catch (Exception e)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
                MessageBox.Show(null, resources.GetString("error_FailedSend"), resources.GetString("dialogWindowCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Core.WriteLog("ERROR: " + e.Message);
                if (core.Config.IsLog)
                {
                    Core.WriteLog("TRACE: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Receives the numbered messages posted by the worker threads and the save paths.
        /// Depending on the id, it rebuilds create-button visibility, sets the status buttons for
        /// the active item, runs the deferred Word or Excel send check, or ends the process. Ids
        /// not listed here are ignored.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            Core.WriteLog("AddinModule_OnSendMessage started");
            if (e.Message == BUTTONS_VISIBLE_EVENT)
            {
                updateButtonsVisible();
            }
            else if (e.Message == BUTTONS_ENABLED_EVENT)
            {
                // The ids come from whichever item is active now, which may differ from the items
                // the worker reloaded; the attachment id is used when present, otherwise the card
                // id.
                string attachId, cardId;
                if (WordApp != null)
                {
                    Word.Document currentDochandle = getActiveDocument();
                    try
                    {
                        attachId = DocEditorCore.GetAttachId(currentDochandle);
                        cardId = DocEditorCore.GetCardId(currentDochandle);
                    }
                    finally
                    {
                        if (currentDochandle != null && Marshal.IsComObject(currentDochandle)) Marshal.ReleaseComObject(currentDochandle);
                    }
                }
                else
                {
                    Excel.Workbook currentDochandle = getActiveWorkbook();
                    try
                    {
                        attachId = DocEditorCore.GetAttachId(currentDochandle);
                        cardId = DocEditorCore.GetCardId(currentDochandle);
                    }
                    finally
                    {
                        if (currentDochandle != null && Marshal.IsComObject(currentDochandle)) Marshal.ReleaseComObject(currentDochandle);
                    }
                }
                setFieldsEnabled(true, (string.IsNullOrEmpty(attachId)) ? cardId : attachId);
            }
            else if (e.Message == SAVE_WORD_EVENT)
            {
                // doNotAskVisible is true for sends that come from a save.
                CheckDoc((Word.Document)eventParameters["doc"], (string)eventParameters["cardId"], (string)eventParameters["attachId"], true);
                // Clearing frees the keys, which the next saveDoc or saveExcel adds again.
                eventParameters.Clear();
            }
            else if (e.Message == SAVE_EXCEL_EVENT)
            {
                CheckExcel((Excel.Workbook)eventParameters["workbook"], (string)eventParameters["cardId"], (string)eventParameters["attachId"], true);
                eventParameters.Clear();
            }
            else if (e.Message == KILL_PROCESS)
            {
                if (WordApp != null)
                {
                    Core.WriteLog("WordApp.Visible " + WordApp.Visible);
                    // Ends the host process only when it has no windows and is not visible, that
                    // is, when it was left running in the background after the last item closed.
                    // If the user opened something during the two-second delay, the check fails
                    // and nothing happens.
                    if (WordApp.Windows.Count < 1 && !WordApp.Visible) Process.GetCurrentProcess().Kill();
                }
                else
                {
                    Core.WriteLog("ExcelApp.Visible " + ExcelApp.Visible);
                    if (ExcelApp.Windows.Count < 1 && !ExcelApp.Visible) Process.GetCurrentProcess().Kill();
                }
            }
            Core.WriteLog("AddinModule_OnSendMessage finished");
        }

        /// <summary>
        /// Runs from the message handler after parallelUpdateButtonsVisible has fetched the allowed
        /// card types. It first hides the three create buttons on both bars and the separator. It
        /// then shows each button whose metaclass name matches an allowed type with allowCreate
        /// set. For example, if only the task type may be created, adxRibbonButton4,
        /// adxCommandBarButton4 and the separator are shown.
        /// </summary>
        protected void updateButtonsVisible()
        {
            Core.WriteLog("updateButtonsVisible started");
            //получение отфильтрованного списка типов из Core#getAllowCardTypeList
            //заполнение словаря - key - название типа,   value - кнопка
            List<allowCardType> allowCardTypes = core.AllowCardTypes;
            Dictionary<string, ADXCommandBarButton> cmbButtonsDict = new Dictionary<string, ADXCommandBarButton>();
            Dictionary<string, ADXRibbonButton> rbButtonsDict = new Dictionary<string, ADXRibbonButton>();
            cmbButtonsDict.Add(CoreConstants.TASK_METACLASS_NAME, adxCommandBarButton4);
            cmbButtonsDict.Add(CoreConstants.SIMPLE_DOC_METACLASS_NAME, adxCommandBarButton5);
            cmbButtonsDict.Add(CoreConstants.CONTRACT_METACLASS_NAME, adxCommandBarButton8);
            rbButtonsDict.Add(CoreConstants.TASK_METACLASS_NAME, adxRibbonButton4);
            rbButtonsDict.Add(CoreConstants.SIMPLE_DOC_METACLASS_NAME, adxRibbonButton5);
            rbButtonsDict.Add(CoreConstants.CONTRACT_METACLASS_NAME, adxRibbonButton9);
            //скрытие неразрешенных типов
            foreach (ADXRibbonButton button in rbButtonsDict.Values)
            {
                button.Visible = false;
            }
            foreach (ADXCommandBarButton b in cmbButtonsDict.Values)
            {
                b.Visible = false;
            }
            // The separator comes back only when at least one ribbon create button is shown.
            adxRibbonSeparator1.Visible = false;
            //отображение разрешенных кнопок
            foreach (allowCardType curType in allowCardTypes)
            {
                if (curType.allowCreate)
                {
                    ADXRibbonButton rbButton = null;
                    if (rbButtonsDict.TryGetValue(curType.name, out rbButton))
                    {
                        rbButton.Visible = true;
                        adxRibbonSeparator1.Visible = true;
                    }
                    ADXCommandBarButton cmbButton = null;
                    if (cmbButtonsDict.TryGetValue(curType.name, out cmbButton))
                    {
                        cmbButton.Visible = true;
                    }
                }
            }
            Core.WriteLog("updateButtonsVisible finished");
        }

        /// <summary>
        /// Wraps Enabled, so an exception from one ribbon control is logged and setFieldsEnabled
        /// carries on with the others.
        /// </summary>
        protected void setEnabled(ADXRibbonButton button, bool isEnabled)
        {
            try
            {
                button.Enabled = isEnabled;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Being static, it is called both from initOnStartup and from ButtonsCommand.execute. It
        /// builds a fresh config on a worker thread and fetches the card type list through the
        /// instance DocEditorCore.GetInstance returns. It then posts BUTTONS_VISIBLE_EVENT so that
        /// updateButtonsVisible applies the list from the message handler. Errors are only logged,
        /// and the create buttons keep their current visibility.
        /// </summary>
        public static void parallelUpdateButtonsVisible()
        {
            ThreadStart threadStart = delegate
            {
                try
                {
                    Core.WriteLog("parallelUpdateButtonsVisible started");
                    CoreConfig coreConfig = getConfig();

                    DocEditorCore c = (DocEditorCore)DocEditorCore.GetInstance(coreConfig);
                    c.GetAllowCardTypeList();
                    // CurrentInstance supplies the module, because this static method has none of
                    // its own.
                    ADXAddinModule.CurrentInstance.SendMessage(BUTTONS_VISIBLE_EVENT, System.IntPtr.Zero, System.IntPtr.Zero);
                    Core.WriteLog("parallelUpdateButtonsVisible finished");
                }
                catch (Exception e)
                {
                    Core.WriteLog("ERROR:" + e.Message);
                    Core.WriteLog("STACK TRACE:" + e.StackTrace);
                    Core.WriteLog("parallelUpdateButtonsVisible finished after error");
                }
            };
            new Thread(threadStart).Start();
        }

        private Word.Document getActiveDocument()
        {
            try
            {
                // The count check returns null when Word has no documents instead of reading
                // ActiveDocument. A COMException is logged and turned into null, while other
                // exception types still reach the caller.
                return (WordApp.Documents.Count > 0) ? WordApp.ActiveDocument : null;
            }
            catch (System.Runtime.InteropServices.COMException error)
            {
                Core.WriteLog("TRACE: " + error.Message);
                Core.WriteLog("TRACE: " + error.StackTrace);
            }
            return null;
        }

        private Excel.Workbook getActiveWorkbook()
        {
            try
            {
                // Only a COMException is turned into null here; there is no document-count check
                // as in the Word version.
                return ExcelApp.ActiveWorkbook;
            }
            catch (System.Runtime.InteropServices.COMException error)
            {
                Core.WriteLog("TRACE: " + error.Message);
                Core.WriteLog("TRACE: " + error.StackTrace);
            }
            return null;
        }

    }
}
