/*
 * Runs an external executable at c.gc_gvs_exe_path through Run to fetch a production plan as JSON,
 * record work and test history, and print labels. AtnaujintiLydrascius fills the checked list box
 * from the parsed plan, and the Get* helpers build command arguments from the operator combo box
 * and the first checked list item, whose index must match gamPlamList. After a successful
 * InsertHistory, Nurasyti lowers the remaining count and keeps the list box and gamPlamList in
 * step. When the local checkbox is checked, the plan-based helpers return fixed defaults and
 * InsertWork and Nurasyti do nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json;

namespace WL800_Loader
{
  partial class Form1 : Form
  {
    /// <summary>
    /// Nuskaito gamybos planą ir užpildo lydraščių sąrašą
    /// </summary>
    public void AtnaujintiLydrascius()
    {
      // If the output does not contain the failure text, everything before the first brace is
      // dropped so only the JSON object is parsed.
      string l_json = Run(c.gc_gvs_exe_path, "-get_plan WL800 testavimas");

      if (!l_json.Contains("Command failed."))
      {
        int i = l_json.IndexOf('{');
        if (i != -1) 
        {
          try
          {
            // On a parse error the message only goes to the console and WL_lydrasciai keeps its
            // previous value, so the list below is rebuilt from that value if it is not null.
            WL_lydrasciai = JsonConvert.DeserializeObject<Lydrasciai>(l_json.Substring(i));
          }
          catch (Exception ex) { Console.WriteLine(ex.Message); }

          if (WL_lydrasciai != null)
          {
            // Item n of the list box must stay matched with gamPlamList[n], because GetLydrastis,
            // GetGaminys, GetUzsakovas and Nurasyti index the plan by the checked item's position.
            chbl_test_auto_uzsakymai.Items.Clear();

            foreach (Lydrastis l in WL_lydrasciai.gamPlamList)
            {
              chbl_test_auto_uzsakymai.Items.Add(l.lydNr + "\tliko:" + l.likesKiekis.ToString() + "\t" + l.uzsakovas);
            }
          }
        }
      }
    }

    // pašalina kabutes, kad reikšmė neišeitų iš kabučių komandinėje eilutėje
    private static string BeKabuciu(string s)
    {
      if (s == null)
        return s;
      // Removing quotes stops the value from closing its quoted argument early.
      s = s.Replace("\"", "");
      // Trailing backslashes are doubled so the closing quote added by Kabutese stays a real
      // quote; for example, a\ has one trailing backslash and becomes a\\.
      int galiniai = s.Length - s.TrimEnd('\\').Length;
      return s + new string('\\', galiniai);
    }

    // apgaubia reikšmę kabutėmis komandinei eilutei
    private static string Kabutese(string s)
    {
      return "\"" + BeKabuciu(s) + "\"";
    }

    /// <summary>
    /// Grąžina pažymėto operatoriaus numerį
    /// </summary>
    private string GetOperatorNr() 
    {
      string o_nr = "-";
      // The index is also checked against DarbList.Count, so a selection without a matching
      // operator entry returns "-".
      if (cbx_test_auto_operator.SelectedIndex != -1 && KR_operatoriai != null && cbx_test_auto_operator.SelectedIndex < KR_operatoriai.DarbList.Count)
      {
        o_nr = KR_operatoriai.DarbList[cbx_test_auto_operator.SelectedIndex].tstNr.ToString();
      }
      return o_nr;
    }

    /// <summary>
    /// Grąžina pažymėto operatoriaus vardą kabutėse
    /// </summary>
    private string GetOperatorName()
    {
      string o_name = "-";
      if (cbx_test_auto_operator.SelectedIndex != -1 && KR_operatoriai != null && cbx_test_auto_operator.SelectedIndex < KR_operatoriai.DarbList.Count)
      {
        o_name = "\"" + BeKabuciu(KR_operatoriai.DarbList[cbx_test_auto_operator.SelectedIndex].darb) + "\"";
      }
      return o_name;
    }

    // suranda pažymėtą lydraštį
    private int GetCheckedUzsakymasIdx()
    {
      // Only the first checked item counts, and -1 is returned when nothing is checked.
      for (int n = 0; n < chbl_test_auto_uzsakymai.Items.Count; n++)
      {
        if (chbl_test_auto_uzsakymai.GetItemCheckState(n) == CheckState.Checked)
        {
          return n;
        }
      }
      return -1;
    }

    /// <summary>
    /// Grąžina parinkto lydraščio numerį
    /// </summary>
    private string GetLydrastis()
    {
      // This default is kept when recording locally or when no order is checked.
      string lydrastis = "00000_0";
      if (chb_test_auto_lokaliai.Checked == false)
      {
        int pz = GetCheckedUzsakymasIdx();
        if (pz != -1)
        {
          lydrastis = WL_lydrasciai.gamPlamList[pz].lydNr;
        }
      }
      return lydrastis;
    }

    /// <summary>
    /// Grąžina parinkto lydraščio gaminio tipą, jei lokaliai įrašoma, tai nuskaitytas modelio pavadinimas iš modulio atminties
    /// </summary>
    private string GetGaminys()
    {
      //first of all if modulis is not "naujas"
      if(info_name.Length != 0)
        return info_name;
      
      // This point is reached only when no model name was read from the module.
      string gaminys = "WL800_TST";
      if (chb_test_auto_lokaliai.Checked == false)
      {
        int pz = GetCheckedUzsakymasIdx();
        if (pz != -1)
        {
          gaminys = WL_lydrasciai.gamPlamList[pz].gamName;
        }
      }
      return gaminys;
    }

    /// <summary>
    /// Grąžina parinkto lydraščio uzsakovą
    /// </summary>
    private string GetUzsakovas()
    {
      string uzsakovas = "-";
      if (chb_test_auto_lokaliai.Checked == false)
      {
        int pz = GetCheckedUzsakymasIdx();
        if (pz != -1)
        {
          // The customer is quoted here, but the "-" default is passed without quotes.
          uzsakovas = "\"" + BeKabuciu(WL_lydrasciai.gamPlamList[pz].uzsakovas) + "\"";
        }
      }
      return uzsakovas;
    }

    /// <summary>
    /// Įrašo atliktą darbą, jei neįrašoma lokaliai,
    /// ir sėkmės atveju rašo į rtb_test_auto_db_err klaidų "konsolę".
    /// </summary>
    private void InsertWork()
    {
      if(chb_test_auto_lokaliai.Checked == true)
        return; 

      // The product argument is fixed as WL800_TST, whatever GetGaminys would return.
      string err = Run(c.gc_gvs_exe_path, "-insert_work testavimas " + Kabutese(GetLydrastis()) + " WL800_TST " + GetOperatorName() + " 1");
      if (!err.Contains("Command failed."))
      {
        rtb_test_auto_db_err.ForeColor = Color.Green;
        rtb_test_auto_db_err.Text += "insert_work - OK\n";
      }
    }

    /// <summary>
    /// Įrašo modulio testavimo istoriją,
    /// sėkmės atveju rašo į rtb_test_auto_db_err klaidų "konsolę" ir nurašo padarytą darbą.
    /// </summary>
    private void InsertHistory()
    {
      // The minor version is padded to two digits, so info_v values 1 and 5 give v1.05.
      string err = Run(c.gc_gvs_exe_path, "-insert_history " + info_sn.ToString() + " " +
                                        Kabutese(GetGaminys()) + " testavimas v" + info_v[0].ToString() + "." + info_v[1].ToString("D2") + " " + Kabutese(GetLydrastis()) + " " + GetOperatorName() + " " + GetUzsakovas() + " 1");

      if (!err.Contains("Command failed."))
      {
        rtb_test_auto_db_err.ForeColor = Color.Green;
        rtb_test_auto_db_err.Text += "insert_history - OK\n";

        Nurasyti();
      }
    }

    // nuraso padaryta darba
    private void Nurasyti()
    {
      if (chb_test_auto_lokaliai.Checked == true)
        return;

      int x = GetCheckedUzsakymasIdx();
      if (x != -1)
      {
        Lydrastis lyd = WL_lydrasciai.gamPlamList[x];

        lyd.likesKiekis--;
        // When the count reaches zero, the plan entry and its list item are removed together so
        // the indexes stay matched, and no item is left checked.
        if (WL_lydrasciai.gamPlamList[x].likesKiekis == 0)
        {
          WL_lydrasciai.gamPlamList.RemoveAt(x);
          chbl_test_auto_uzsakymai.Items.RemoveAt(x);
        }
        else
        {
          Lydrastis dbl = WL_lydrasciai.gamPlamList[x];
          // The item is replaced so its text shows the new count, for example 3 becomes liko:2,
          // and it is checked again so the same order stays selected for the next module.
          chbl_test_auto_uzsakymai.Items.RemoveAt(x);
          chbl_test_auto_uzsakymai.Items.Insert(x, dbl.lydNr + "\tliko:" + dbl.likesKiekis.ToString() + "\t" + dbl.uzsakovas);
          chbl_test_auto_uzsakymai.SetItemChecked(x, true);
        }
      }
    }

    /// <summary>
    /// Spausdina modulio lipduką
    /// </summary>
    private string SpauzdintiLipduka()
    {
      // An empty info_name means no module info has been read, so a message is shown and an empty
      // string is returned without running the command.
      if (info_name.Length == 0)
      {
        MessageBox.Show("Nera modulio info, prijunkite moduli prie USB adapterio ir spauskite COM: Open");
        return "";
      }
      return Run(c.gc_gvs_exe_path, "-print_label " + Kabutese(info_name) +
                                        " v" + info_v[0].ToString() + "." + info_v[1].ToString("D2") +
                                        " " + info_sn.ToString() + " " + GetOperatorNr());
    }

    /// <summary>
    /// Spausdina klaidos lipduką
    /// </summary>
    private string SpauzdintiErrLipduka()
    {
      // Printing goes ahead when there is either a failure message or a failed step number.
      if (test_failed_msg.Length == 0 && test_step_failed == -1)
      {
        MessageBox.Show("Nezinomas klaidos kodas, negalima atspauzdinti lipduko");
        return "";
      }
      // The whole text is passed as one quoted argument, with the failed step number in
      // parentheses.
      return Run(c.gc_gvs_exe_path, "-print_error \"(" + test_step_failed.ToString() + ") sn:" + info_sn.ToString() + " nepavyko:" + BeKabuciu(test_failed_msg) + "\"");
    }
  }
}
