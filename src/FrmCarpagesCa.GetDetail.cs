/*
 * Walks a snapshot of the queued targets, opens each page in the embedded browser and reads name,
 * identifier, address, city, postal code, phone, website, photo and map coordinates from fixed
 * XPath locations into a Lead. Each target is copied into a Lead with Mapster, given the session's
 * search keyword and category, then compared with the stored results by name plus address or name
 * plus URL. A duplicate is logged and removed from the queue; a new record that has an identifier
 * is stored, after which the session is saved and the menu's count is refreshed.
 * Session.IsProcessing is checked between the slow steps so that a stop request returns early, and
 * a random pause separates pages. When the loop runs to its end, scraping is stopped, the session
 * is saved, the browser returns to the last page and a completion message is shown.
 */
using Mapster;
using Newtonsoft.Json;
using Sunny.UI;
using System;
using System.Linq;
using System.Threading.Tasks;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        /// <summary>
        /// UI changes go through Invoke. Any exception is logged together with the last step
        /// marker, and scraping is stopped instead of letting the exception escape.
        /// </summary>
        private async Task GetDetail()
        {
            // Step marker that is set before each phase and printed in the error log. Some values
            // are set at more than one place, so a marker narrows the failure down to a few phases
            // rather than exactly one.
            var lastActionId = 0;

            Session.LastProcess = "";

            // Holds the URL of the last target visited. After the loop the browser is sent back to
            // it, and an empty value skips the duplicate check and the storing step for that
            // target.
            var currentUrl = "";

            try
            {
                lastActionId = 1;

                var index = 0;
                // The count is taken before the loop, so the progress maximum stays at the
                // starting size even as entries are removed. For example, 10 targets give a
                // maximum of 10.
                var total = Session.Targets.Count;

                this.Invoke(new Action(() =>
                {
                    this.Progres.Value = 0;
                    this.Progres.Maximum = total;
                    this.Progres.Style = UIStyle.Green;
                }));

                lastActionId = 2;

                // Iterates over a copy because matching entries are removed from Session.Targets
                // inside the loop, and changing a List while enumerating it directly would throw.
                foreach (var target in Session.Targets.ToList())
                {
                    if (!this.Session.IsProcessing)
                    {
                        return;
                    }

                    lastActionId = 3;

                    // Adapt builds a new Lead from the target's matching properties, so values set
                    // below go on the Lead, not on the queued target.
                    var li = target.Adapt<Lead>();

                    index++;

                    currentUrl = li.Url;

                    // Produces a progress line such as "label 3/10 name", using the name copied
                    // from the target.
                    this.AddLog(string.Format("{0} {1}/{2} {3}", BaseConfig<AppConfig>.Current.GetDetail, index, total, li.Name), "轭轊轂轋", true);

                    await Browser.NavigateAndWaitAsync(li.Url, 30000);

                    // Checked again after navigation, so a stop requested while the page loads
                    // ends the run before any parsing.
                    if (!Session.IsProcessing)
                    {
                        return;
                    }

                    lastActionId = 5;

                    var xpath = "";

                    li.Search = Session.SearchKeyword;
                    li.Category = Session.Category;

                    lastActionId = 6;

                    xpath = "ﰣﰣﱨﱥﱺﱗﱌﱯﱠﱭﱿﱿﰱﰫﱡﱭﱥﱢﰡﱯﱣﱢﱸﱭﱥﱢﱩﱾﰫﱑ";

                    // The title element is required. Without it the target is skipped with a log
                    // line and stays in the queue, and neither the progress tick nor the pause
                    // between pages happens.
                    var title = await this.Driver.FindElementSafe(xpath, true);

                    if (title == null)
                    {
                        this.AddLog(Obsalin.Localization.Message.CannotFindTitle, "", true);

                        continue;
                    }

                    await title.EvaluateFunctionAsync("(element) => {return element.innerText}");

                    // A fixed 1.5-second pause before the remaining lookups on the page.
                    await Task.Delay(1500);

                    lastActionId = 7;

                    xpath = "//*[@id='__next']/div/main/div[2]/div/div/div[1]/div/div[3]/div[2]/div/div/div[3]/div[2]/div/div";

                    var name = await this.Driver.FindElementSafe(xpath, true);

                    // Primary layout: the element's text becomes the name, and its href, cut after
                    // one marker and then between two more, becomes ExtId.
                    if (name != null)
                    {
                        var nameStr = await name.EvaluateFunctionAsync<string>("(element) => {return element.innerText}", name);
                        var linkVal = await name.EvaluateFunctionAsync<string>("(element) => {return element.href}", name);

                        linkVal = linkVal.GetAfter("એ\u0A8Eઊઇ\u0A8Eઙૄ");
                        linkVal = StringHelper.GetBetween(linkVal, "䏈", "昳");

                        li.ExtId = linkVal;
                        li.Name = nameStr;

                        if (string.IsNullOrEmpty(nameStr))
                        {
                            // An empty name text is replaced by a fixed placeholder.
                            li.Name = "ΟΰαΰΧγαΫέ";
                        }
                    }

                    // Alternate layout, used only when the primary name element is missing. The
                    // name comes from another absolute path, and ExtId is taken from the argument
                    // of the sendEmail JavaScript link on a bold anchor.
                    if (name == null)
                    {
                        xpath = "/html/body/div[5]/div[2]/div[1]/div/div[1]/div/div[3]/div[2]/div/div/div[3]/div[2]/div";

                        var name2 = await this.Driver.FindElementSafe(xpath, true);

                        if (name2 != null)
                        {
                            li.Name = await name2.EvaluateFunctionAsync<string>("(element) => {return element.innerText}");
                        }

                        xpath = "//a[@class='boldfont']";

                        var mail = await this.Driver.FindElementSafe(xpath, true);

                        if (mail != null)
                        {
                            var linkVal = await mail.EvaluateFunctionAsync<string>("(element) => {return element.href}");

                            linkVal = linkVal.GetAfter("JavaScript:sendEmail('");

                            li.ExtId = StringHelper.GetBetween(linkVal, "餃", "\uEBEE");
                        }
                    }

                    // Every record gets the same fixed country value.
                    li.Country = "ᵚᵸᵷᵸᵽᵸ";

                    lastActionId = 7;

                    xpath = "㍧㍦㍦㌺㌹㌨㌧㌒㌉㌪㌥㌨㌺㌺㍴㍮㌹㌼㌺㌡㍤㌸㌼㌨㌻㌽㌬㌻㍤㌥㌬㌯㌽㍮㌔";

                    // Unlike FindElementSafe on the driver, XPathAsync is called on the title
                    // element. Only the first match is read.
                    var postAddress = await title.XPathAsync(xpath);

                    if (postAddress != null && postAddress.Length > 0)
                    {
                        string postAddressStr = await postAddress[0].EvaluateFunctionAsync<string>("(element) => {return element.innerText}", postAddress[0]);
                        // City is the text between two markers. Address is the text before the
                        // city and Postal the text after it, after removing fixed pieces. For
                        // example, in "12 Main Laval H7N" with city "Laval", Address is "12 Main "
                        // and Postal is "H7N" after trimming.
                        var city = StringHelper.GetBetween(postAddressStr, "軃", "엗");

                        li.Address = postAddressStr.GetBefore(city).Replace("ᐧ", "");
                        li.City = city;
                        li.Postal = postAddressStr.GetAfter(city).ReplaceByEmpty(new[] { "팉팈", "\uDD1F" }).Trim();
                    }

                    // Fallback used when the first address path matches nothing. Here the city and
                    // postal code are removed from the full text to leave the address, and then
                    // fixed substrings are substituted.
                    if (postAddress == null || postAddress.Length == 0)
                    {
                        xpath = "/html/body/div[5]/div[2]/div[2]/div[1]/div/span[1]";

                        var postAddress2 = await title.XPathAsync(xpath);

                        if (postAddress2.Length > 0)
                        {
                            string postAddressStr = await postAddress2[0].EvaluateFunctionAsync<string>("(element) => {return element.innerText}", postAddress2[0]);
                            var city = StringHelper.GetBetween(postAddressStr, "ꫜ", "\uE9CC");
                            var postal = postAddressStr.GetAfter(city).Replace("ᰑᰐ", "");

                            postAddressStr = postAddressStr.ReplaceByEmpty(new[] { city, postal }).Replace("힢", "㩎");
                            postAddressStr = postAddressStr.Replace("ፗፗ", "ꥨ");

                            li.Address = postAddressStr;
                            li.City = city;
                            li.Postal = postal;
                        }
                    }

                    if (li.City.Contains(""))
                    {
                        li.City = li.City.ReplaceByEmpty(new[] { "" });
                    }

                    lastActionId = 5;

                    xpath = "㎟㎟㏑㏫㏰㏓㏜㏑㏃㏃㎍㎗㏜㏙㏞㏛㎝㏓㏟㏝㏀㏜㏕㏈㎗㏭";

                    // Only the first match is used. The cleaned text replaces li.Phone only when
                    // it is non-empty, so otherwise any phone copied from the target stays in
                    // place.
                    var phone = await title.XPathAsync(xpath);

                    if (phone.Length > 0)
                    {
                        var phoneStr = await phone[0].EvaluateFunctionAsync<string>("(element) => {return element.innerText}", phone[0]);

                        phoneStr = phoneStr.ReplaceByEmpty(new[] { "ਭ਼ਵ\u0A63" }).Trim();

                        if (!string.IsNullOrEmpty(phoneStr))
                        {
                            li.Phone = phoneStr.ReplaceByEmpty(new[] { "靶", "悹", "얕", "钯", "誟", "鯔" });
                        }
                    }

                    // Formatting applies to Phone and Phone2 whatever their source, using the
                    // session's format and initial-digit filter settings. Empty values are left
                    // untouched.
                    if (!string.IsNullOrEmpty(li.Phone)) li.Phone = li.Phone.FormatPhone(Session.Settings.PhoneFormat, Session.Settings.FilterPhoneInitial);

                    if (!string.IsNullOrEmpty(li.Phone2)) li.Phone2 = li.Phone2.FormatPhone(Session.Settings.PhoneFormat, Session.Settings.FilterPhoneInitial);

                    lastActionId = 8;

                    xpath = "//*[@id='__next']/div/main/div[2]/div/div/div[1]/div/div[3]/div[2]/div/div/div[3]/div[2]/div/div/span[3]";

                    var website = await this.Driver.FindElementSafe(xpath, true);

                    if (website != null)
                    {
                        li.Website = await website.EvaluateFunctionAsync<string>("(element) => {return element.innerText}", website);
                    }

                    lastActionId = 15;

                    xpath = "//*[@id='__next']/div/main/div[2]/div/div/span[1]";

                    var photoUrl = await title.XPathAsync(xpath);

                    if (photoUrl.Length > 0)
                    {
                        // Reads the inline CSS background value, so Photo holds a style string
                        // rather than a bare address.
                        li.Photo = await photoUrl[0].EvaluateFunctionAsync<string>("(element) => {return element.style.background}", photoUrl[0]);
                    }

                    xpath = "//*[@id='myModal']/div/div/div[3]";

                    var mapdiv = await this.Driver.FindElementSafe(xpath, true);

                    // When the map element is already present, its style attribute removal is
                    // started without being awaited, the element is clicked, and a 7-second wait
                    // follows before the map is read.
                    if (mapdiv != null)
                    {
                        _ = mapdiv.RemoveAttributeAsync("style");
                        await mapdiv.ClickAsync();

                        await Task.Delay(7000);

                        xpath = "//*[@id='bigMap']";

                        var googlemap = await this.Driver.FindElementSafe(xpath, true);

                        if (googlemap != null)
                        {
                            var url = await googlemap.GetBaseUriAsync();

                            // The page address holds a segment with both coordinates between two
                            // markers. Longitude is cut from inside that segment, latitude is the
                            // part before it, and one fixed character is then stripped from
                            // latitude.
                            var coords = StringHelper.GetBetween(url, "ꒁꓮ", "ؠ٫ٮٻٮ");
                            var lng = StringHelper.GetBetween(coords, "\uEDB0", "鄛");
                            var lat = coords.GetBefore(lng);
                            lat = lat.ReplaceByEmpty(new[] { "晀" });

                            li.Latitude = lat;
                            li.Longitude = lng;
                        }
                    }

                    // When the map element is missing, a link whose title contains "CLIQ" is
                    // clicked first, followed by a 5-second wait. The map is then reached through
                    // the FicheInfo element and parsed the same way with different markers.
                    if (mapdiv == null)
                    {
                        xpath = "//a[contains(@title, 'CLIQ')]";

                        var mapbutton = await this.Driver.FindElementSafe(xpath, true);

                        if (mapbutton != null)
                        {
                            await mapbutton.ClickAsync();
                            await Task.Delay(5000);

                            xpath = "//*[@id='myModal']/div/div/div[3]";

                            var modal = await this.Driver.FindElementSafe(xpath, true);

                            if (modal != null)
                            {
                                xpath = "//*[@id='FicheInfo']/div/div/div[3]";

                                var back = await this.Driver.FindElementSafe(xpath, true);

                                if (back != null)
                                {
                                    _ = back.RemoveAttributeAsync("style");
                                    await back.ClickAsync();

                                    await Task.Delay(7000);

                                    xpath = "//*[@id='bigMap']";

                                    var googlemap = await this.Driver.FindElementSafe(xpath, true);

                                    if (googlemap != null)
                                    {
                                        var url = await googlemap.GetBaseUriAsync();

                                        var coords = StringHelper.GetBetween(url, "ꪋꫤ", "渭湦湣湶湣");
                                        var lng = StringHelper.GetBetween(coords, "엏", "ꪨ");
                                        var lat = coords.GetBefore(lng);
                                        lat = lat.ReplaceByEmpty(new[] { "ඃ" });

                                        li.Latitude = lat;
                                        li.Longitude = lng;
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(currentUrl))
                    {
                        // The first rule flags a duplicate on the same name and address, the
                        // second on the same name and URL. Both remove queue entries whose LinkUrl
                        // equals the Lead's Url. Duplicates skip the progress tick and the debug
                        // log.
                        if (this.Result.Datas.Where(x => x.Name == li.Name && x.Address == li.Address).FirstOrDefault() != null)
                        {
                            this.AddLog(string.Format("ḄḦḷḇḦḷḢḪḯṣḰḷḦḳṣḸṳḾṣṹṣḸṲḾṣṮṣḸṱḾ", lastActionId, li.Url, BaseConfig<AppConfig>.Current.DuplicateData), "뇭뇊뇂뇋", true);

                            this.Session.Targets.RemoveAll(x => x.LinkUrl == li.Url);
                        }
                        else if (this.Result.Datas.Where(x => x.Name == li.Name && x.Url == li.Url).FirstOrDefault() != null)
                        {
                            this.AddLog(string.Format("{0} {1} {2}", lastActionId, li.Url, BaseConfig<AppConfig>.Current.DuplicateData), "डआऎइ", true);

                            this.Session.Targets.RemoveAll(x => x.LinkUrl == li.Url);
                        }
                        else
                        {
                            lastActionId = 16;

                            // Only records with an ExtId are stored and removed from the queue. A
                            // record without an ExtId stays queued, but the progress bar still
                            // advances.
                            if (!string.IsNullOrEmpty(li.ExtId))
                            {
                                lastActionId = 19;

                                this.Session.Targets.RemoveAll(x => x.LinkUrl == li.Url);

                                this.Result.AddData(li);

                                this.Session.LastUpdate = DateTime.Now;

                                // The session is saved after every stored record, and the menu
                                // form's UpdateStat is called late-bound with the account and the
                                // new result count.
                                this.SaveSession(false);

                                ((dynamic)this.FrmMenu).UpdateStat(this.Account, this.Result.Datas.Count.ToString());
                            }

                            lastActionId = 17;

                            this.Invoke(new Action(() => this.Progres.Value += 1));

                            lastActionId = 18;

                            if (this.Session.IsDebug)
                            {
                                this.AddLog(JsonConvert.SerializeObject(li), "呄呣呫呢", true);
                            }

                            // A stop request returns here without the pause between pages.
                            if (!Session.IsProcessing)
                            {
                                return;
                            }
                        }
                    }

                    lastActionId = 19;

                    // The pause length comes from RandomNumber with the detail interval settings
                    // as its bounds and is counted in seconds. For example, a value of 5 waits
                    // 5000 ms.
                    int delaySec = new RandomGenerator().RandomNumber(Session.Settings.IntervalDetailMin, Session.Settings.IntervalDetailMax);

                    ShowWaiting(delaySec);

                    await Task.Delay(delaySec * 1000);
                }

                lastActionId = 20;

                // Reached only when every target has been visited. The early returns on a stop
                // request skip the saving and the completion message.
                this.StopScrape();

                this.timerSaveSetting.Enabled = false;

                Session.LastProcess = "";

                this.Session.LastUpdate = DateTime.Now;

                this.SaveSession(false);

                lastActionId = 21;

                var mill = 10000;

                // Polls at most 100 times, every 100 ms (10000 / 100), so the wait is about 10
                // seconds. It ends early once no stored record has a Progres value below 2.
                for (var waited = 0; waited < mill / 100; waited++)
                {
                    if (this.Result.Datas.Where(x => x.Progres < 2).Count() == 0)
                    {
                        break;
                    }

                    await Task.Delay(100);
                }

                // Returns the browser to the last visited page. If no target was visited,
                // currentUrl is still the empty string set at the start.
                this.Browser.WebView.CoreWebView2.Navigate(currentUrl);

                var finished = BaseConfig<AppConfig>.Current.Completed.Replace("", this.ToolName);

                this.AddLog(finished, "", true);
                this.ShowSuccessDialog(finished, true);
            }
            catch (Exception ex)
            {
                // The error text is built from the configured format, with the step marker and the
                // exception message as its arguments.
                this.AddLog(string.Format(BaseConfig<AppConfig>.Current.ErrorScraping, lastActionId, ex.Message), "ਤਓਓ\u0A0Eਓ", true);

                this.StopScrape();
            }
        }
    }
}
