/*
 * Provides a multi-line text box and a Post Message button; posting adds the text as a new
 * SPTwitter list item and records any @-words in its TwitterMentions field. CreateChildControls
 * builds the two controls and wires the click handler. RenderContents writes two script references
 * from the site's Style Library and lays the controls out inside hand-written tables.
 * btnPost_Click performs the write on postback and clears the box.
 */
namespace MilaDor.SPTwitter.WebParts.NewMessage
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.ComponentModel;
    using System.Web.UI.WebControls;
    using System.ServiceModel.Syndication;
    using System.Web.UI.HtmlControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    [ToolboxItem(false)]
    public class NewMessage : WebPart
    {
        public NewMessage()
        {
        }
        /// <summary>
        /// Words of the posted text; filled and read only in btnPost_Click.
        /// </summary>
        private string[] messageSplit;
        protected Image img;


        private static string TwitterList = "SPTwitter";
        /// <summary>
        /// Comma-terminated list of @-words written to TwitterMentions; btnPost_Click appends to it
        /// on each post.
        /// </summary>
        private string mentions = string.Empty;
        protected TextBox txtMessage;
        protected Button btnPost;
        /// <summary>
        /// Overrides RenderContents without calling the base, so only the markup written here is
        /// output; txtMessage and btnPost must already exist from CreateChildControls.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter output)
        {
            //Gets site
            string site = SPContext.Current.Site.RootWeb.Url;

            // Add script
            output.Write("<script type='text/javascript' src='" + site + "/Style Library/MilaDor/Javascript/jquery-1.4.2.js'></script>");
            output.Write("<script type='text/javascript' src='" + site + "/Style Library/MilaDor/Javascript/SPTwitter.js'></script>");
                      
            
            //Create Html container
            output.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            output.RenderBeginTag(HtmlTextWriterTag.Table);
            output.RenderBeginTag(HtmlTextWriterTag.Tr);
            // This first table holds a single row of two empty cells.
            output.AddAttribute(HtmlTextWriterAttribute.Width, "1px");

            output.RenderBeginTag(HtmlTextWriterTag.Td);

            output.RenderEndTag();
            output.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            output.AddAttribute(HtmlTextWriterAttribute.Align, "Left");

            output.RenderBeginTag(HtmlTextWriterTag.Td);            
            output.RenderEndTag();

            output.RenderEndTag();
            output.RenderEndTag();

            
            output.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");                
            output.RenderBeginTag(HtmlTextWriterTag.Table);

            output.RenderBeginTag(HtmlTextWriterTag.Tr);
            // These apply to the td below, because the tr has already been opened.
            output.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            output.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Arial");
            output.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "8pt");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.RenderEndTag();
            output.RenderEndTag();

            output.RenderBeginTag(HtmlTextWriterTag.Tr);
            output.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            txtMessage.RenderControl(output);
            output.Write("(Maximum characters: 150)<br/><span class='charLeft'> </span>  Characters left");
            output.Write("<br />");
            btnPost.RenderControl(output);
            output.RenderEndTag();

            output.RenderEndTag();
            output.RenderEndTag();

            // Closes the outer div opened at the top; every RenderBeginTag above is matched by one
            // RenderEndTag in reverse order.
            output.RenderEndTag();

        }


        /// <summary>
        /// The controls are created here so that the button exists for its Click to be raised on
        /// postback; base.CreateChildControls runs last.
        /// </summary>
        protected override void CreateChildControls()
        {

            // Message box
            txtMessage = new TextBox();
            txtMessage.CssClass = "txtMessage";
            txtMessage.Style.Add("WIDTH", "100%");
            txtMessage.MaxLength = 255;
            txtMessage.Text = "";
            txtMessage.TextMode = TextBoxMode.MultiLine;
            txtMessage.Rows = 5;
            Controls.Add(txtMessage);
            

            //Publish
            btnPost = new Button();
            btnPost.CssClass = "btnPostMessage";
            btnPost.Text = "Post Message";
            btnPost.Font.Size = new FontUnit("8pt");
            btnPost.Click += new EventHandler(btnPost_Click);
            Controls.Add(btnPost);
            base.CreateChildControls();
        }
        void btnPost_Click(object source, EventArgs args)
        {
            if (txtMessage.Text.Length > 0)
            {
                SPWeb web = SPContext.Current.Web;
                    if (web != null)
                    {
                        SPUtility.ValidateFormDigest();
                        web.AllowUnsafeUpdates = true;
                        SPList vSPTwitterList = web.Lists[TwitterList];
                        SPListItem vListItem = vSPTwitterList.Items.Add();
                        vListItem["Title"] = txtMessage.Text;
                        messageSplit = txtMessage.Text.Split(' ');
                        foreach (string s in messageSplit)
                        {
                            if (s.StartsWith("@"))
                            {
                                mentions = mentions + s.Replace(',', ' ') + ",";
                            }
                        }
                        vListItem["TwitterMentions"] = mentions;
                        vListItem.Update();
                    }
            }
            // Runs whether or not an item was added, so the box is empty after every click.
            txtMessage.Text = "";
        }
    }
}
