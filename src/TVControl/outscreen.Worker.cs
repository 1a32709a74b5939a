/*
 * Runs the background job chosen by WorkKind and turns its result into the next screen. The jobs
 * are a parsed day of the open channel, a now-on-air list across selected channels, a text search,
 * a favorites view, and an HTTP download of programs, news, the channel list or an icon archive.
 * The list jobs share the EntryTexts and EntryCodes vectors, then copy them into ProgramTexts and
 * ProgramCodes or into the per-day favorites arrays before a screen is built. A channel other than
 * the open one is read through LoadChannelProgram into ProgramBuffer and parsed; result_process 1
 * then reads the _tmp program arrays, and 2 reads the open channel's arrays. Downloads inflate,
 * store and persist data, and the end of All_Process clears the busy flags and may chain a news
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using System.IO;
using Djaz.Components;
using System.IO.Compression;
using System.Net;
using System.Threading;
using App.Menus;

namespace TVControl
{
	public partial class outscreen: Form
		{
	/////////////////////////////
	//  SCREENS	
	/////////////////////////////
		
	///////////////////////////////////////////////
	//         ALL PROGRAM CHANNEL
	///////////////////////////////////////////////		
		public void All_Process()
		{

						
			// IsWorking stays set for the whole job and is cleared at the end of the method,
			// except that the download case clears it at its own start.
			IsWorking = true;	
			// Count of selected channels; it is zero when no selection array exists, so the loops
			// over _Selected then run no times.
			int selected = _Selected == null ? 0 : _Selected.Length;
			int result_process = 0;
			switch(WorkKind)
			{
				case WorkChannelDay:
				// Only the buffered program text is parsed, and the buffer is then dropped;
				// PageIndex -1 and SelectionIndex 0 reset paging and selection.
				SetStatusText(ResourceLoader.LoadEmbeddedString(9248));
				SelectionIndex = 0;
				PageIndex = -1;
                _Current_Procces_Channel = _Current_Channel;
			    ParseProgramData(ProgramBuffer,false);
			    ProgramBuffer=null;
				break;
				
	///////////////////////////////////////////////
	//         EACH CHANNEL PROGRAM
	/////////////////////////////////////////////			
				case WorkNowOnAir:
				bool result = false;
				// option[6] sets how many programs after the current one are listed per channel;
				// zero lists only the current one.
				int pr=int.Parse(option[6]);
				SelectionIndex=0;
				EntryTexts = new Vector();
                EntryCodes = new Vector();
				int current_number_days = GetCurrentSearchTime();
				// The loop stops early once IsBuilding is cleared. For each channel,
				// result_process 1 means freshly parsed into the _tmp arrays, 2 means the open
				// channel's arrays, and 0 means nothing to show.
				for(int jj=0; jj < selected && IsBuilding; jj++)
				{
					result_process=0;
					int cn=_Selected[jj];
					_Current_Procces_Channel = cn;
					bool channelLoaded = false;

				  // A channel other than the open one, or any channel while the open channel is 0,
				  // is loaded only when its status is 2.
				  if (_Current_Channel != cn || _Current_Channel==0)
				  {

					if(_Status[cn] == 2)
					{
					   LoadChannelProgram(ChannelId[cn],cn);
					   SetStatusText(ResourceLoader.LoadEmbeddedString(9276));
					   // A failed load leaves ProgramBuffer null, and the channel is skipped.
					   if(ProgramBuffer == null) continue;
					   ParseProgramData(ProgramBuffer,true);
					   
					   // When IsProgramRequested is set, this channel yields no entries; the flag
					   // is cleared here so the next channel is not affected.
					   if (IsProgramRequested) 
					   {
					      result_process = 0;
						  IsProgramRequested = false;
					   }
					   else
					   {
					      result_process = 1;
					   }					   
					   ProgramBuffer=null;
					   channelLoaded = true;   					
					}
					
				  }
				
				  // Fallback when nothing was parsed: other channels with status 1 are skipped.
				  // The open channel shows its own arrays when its status is 2 and nothing when it
				  // is 4. Every other case keeps the 0 set at the top of the loop.
				  if (!channelLoaded)
				  {
				   if (_Current_Channel != cn)
				   {
					 if(_Status[cn]== 1)
					    continue;
				   }
				   
				   if(_Current_Channel == cn && _Status[cn]== 2)
				      result_process = 2;
				  	 else if(_Current_Channel==cn && _Status[cn]== 4)
				      result_process = 0;
				  }
				   
				   // Each channel with data adds a header entry with its name and a header code
				   // whose only set field is the channel at index 1, followed by its current
				   // program.
				   if(result_process > 0)
				   {
		    	   		result = true;
						EntryTexts.addElement(FONTencode(ResourceLoader.LoadEmbeddedString(9304)+_Name[cn]));
						
						// The chosen index refers to the first day's programs, which
						// GetProgramData and GetProgramCount both read.
						int nom = FindProgramIndexAt(current_number_days,result_process);
						Byte[] byteProg = GetProgramData(result_process,nom);
						EntryTexts.addElement(byteProg);

						// The end time is the next program's start, or start plus 15 minutes for
						// the last program. For example, a 600-minute start followed by one at 660
						// gives 660, and a last program at 600 gives 615.
						int startTime= ParseTimeToMinutes(byteProg);
						int endTime = startTime+15;
						if(GetProgramCount(result_process)>nom+1)
						{
							Byte[] nextProgram = GetProgramData(result_process,nom+1);
							endTime = ParseTimeToMinutes(nextProgram);
						}
						int[] header = new int[5];
						header[1]=_Current_Procces_Channel;
						EntryCodes.addElement(header);
						int[] entryCode = new int[5];
						// Entry code layout: [0] day code, [1] channel, [2] start minutes, [4] end
						// minutes; [3] stays 0 in this list.
						entryCode[0]=_CH_Date_tmp[0];
						entryCode[1]=_Current_Procces_Channel;
						entryCode[2]=startTime;
						entryCode[4]=endTime;
						EntryCodes.addElement(entryCode);
						// Adds up to pr further programs. With pr 2 the loop runs for i_i 1 and 2
						// and stops at 3, or earlier when the day runs out; with pr 0 it adds
						// none.
						for(int i_i=1; pr > 0 &&(GetProgramCount(result_process)>nom+i_i && pr+1 !=i_i);i_i++)
						{
						   byteProg=GetProgramData(result_process,nom+i_i);
						   EntryTexts.addElement(byteProg);


						   startTime= ParseTimeToMinutes(byteProg);
						   endTime = startTime+15;

						   if(GetProgramCount(result_process)>nom+i_i+1)
						   {
							Byte[] nextProgram = GetProgramData(result_process,nom+i_i+1);
							endTime = ParseTimeToMinutes(nextProgram);
						   }
						   int[] programCode = new int[5];
						   programCode[0]=_CH_Date_tmp[0];
						   programCode[1]=_Current_Procces_Channel;
						   programCode[2]=startTime;
						   programCode[4]=endTime;
						   EntryCodes.addElement(programCode);
						}

						// The list screen is rebuilt after every channel that has data, so the
						// display grows as channels are processed.
						ProgramTexts=new Byte[EntryTexts.size()][];
						EntryTexts.copyInto(ProgramTexts);
						ProgramCodes=new int[EntryCodes.size()][];
						EntryCodes.copyInto(ProgramCodes);

						BuildProgramListScreen();
					    CurrentState = StateNowOnAir;
						Repaint();
				   }
				   
				  }
				   // When no channel produced a list and the last channel's result is 0, the
				   // channel-load screen is shown and WorkerThread is released.
				   if(!result && result_process ==0)
				   {
					    IsLoadingChannel=true;
					    WorkerThread=null;
						BuildLoadScreen();
						this.ReturnState = this.CurrentState = StateChannelLoad;

						Repaint(true);
				   }
				   
				   break;
	///////////////////////////////////////////////
	//         DAY PROGRAM
	/////////////////////////////////////////////			
				case WorkSearch:

				SelectionIndex=0;

				int max_p=0;
				IsSearchFound=false;
				EntryTexts = new Vector();
				EntryCodes = new Vector();
				
				// With the open channel at 100000 and scope 0, the search switches to scope 1 and
				// today only.
				if(_Current_Channel == 100000 && SearchScope == 0) 
				{
                   SearchScope = 1;
                   IsTodayOnly = true;
				}
				// Scope 0 searches the open channel's days, and scope 1 searches every selected
				// channel. max_p is the number of days to scan: 1 for today only, otherwise all
				// loaded days.
				switch(SearchScope)
				{
				   case 0:		
                        max_p = IsTodayOnly ? 1 : _CH_Date.Length;
				        SetProgress(max_p);
				        BuildChannelEntries(max_p,2,_Current_Channel);
				   break;
	   
				   case 1:
				        for(int i=0; i < selected && IsBuilding; i++)
				        {
					      int cn=_Selected[i];
						  _Current_Procces_Channel = cn;

					   // Other channels are loaded only with status 2, and any other status skips
					   // them. The open channel is read from its own arrays with result 2.
					   if (_Current_Channel != cn && _Status[cn]== 2 )
						{
						  LoadChannelProgram(ChannelId[cn],cn);	
						  SetStatusText(ResourceLoader.LoadEmbeddedString(9310));
						  if(ProgramBuffer == null) continue;
						  ParseProgramData(ProgramBuffer,IsTodayOnly);
					   	  ProgramBuffer=null;
						  max_p = IsTodayOnly ? 1 : _CH_Date_tmp.Length;
						  result_process = 1;
					   } 
					   else if (_Current_Channel != cn && _Status[cn] != 2)
					        continue;
					
					   if (_Current_Channel == cn)
					   {
					       result_process=2;
					       max_p = IsTodayOnly ? 1 : _CH_Date.Length;
					   }					   
				   // BuildChannelEntries appends to the shared vectors, so matches accumulate
				   // across channels.
				   BuildChannelEntries(max_p,result_process,cn);

		           }
		   
			   break;
			   }
				
				// No match anywhere returns to the text entry screen with IsNothingFound set.
				if(!IsSearchFound)
				{
				   BuildTextEntryScreen();
				   CurrentState = StateSearchEntry;
				   IsNothingFound=true;
				}
				Repaint(true);
			   break;
	///////////////////////////////////////////////
	//         FAVORITE CHANNEL PROGRAM
	/////////////////////////////////////////////			
				case WorkFavorites:		
				EntryCodes = new Vector();
				SelectionIndex=0;
				int r=-1;
				
                EntryTexts = new Vector();
				bool session = true;
                PageIndex = -1;

                _Favorite_CH_Program = null;
	            _Favorite_CH_Date = null;
                // Distinct day codes taken from column FavoriteDayColumn of the favorites table.
                // They line up with the slots of _Favorite_CH_Program, _Favorite_CH_Code and
                // _Favorite_CH_Date.
                int[] fav_all_days = GetDistinctFavoriteColumn(FavoriteDayColumn);
				
				int favoriteCount = FavoriteChannels.Length;
			
				for(int j=0, jlen=favoriteCount; j < jlen && IsBuilding ; j++)
				{
				    result_process=0;
					_Current_Procces_Channel = r = FavoriteChannels[j];
					// Same loading rule as the other jobs: status 2 loads and parses, status 1
					// skips, and the open channel uses result 2.
					if(_Current_Channel != r && _Status[r] == 2)
					{
					   LoadChannelProgram(ChannelId[r],r);	
					   SetStatusText(ResourceLoader.LoadEmbeddedString(9330));
					   if(ProgramBuffer == null) continue;
					   ParseProgramData(ProgramBuffer,false);
					   ProgramBuffer=null;
					   result_process = 1;
					} 
					else if (_Current_Channel != r && _Status[r] == 1)
					       continue;
					
					if(_Current_Channel == r)
					  result_process = 2;

					if(result_process <= 0) continue;
					
					Byte[][][] chPrograms=result_process==1?_CH_Program_tmp:_CH_Program;
					int[] da=result_process==1?_CH_Date_tmp:_CH_Date;
					
					  // Only days present both in this channel's data and among the favorite days
					  // are scanned, in the order of the favorite days.
					  int[] favDays = FilterDatesByCodes(da,fav_all_days);
	   				  int fa_n = favDays.Length;
					
					  if(_Favorite_CH_Program == null)
					  {
					     // The per-day arrays are allocated once, with one slot per distinct
					     // favorite day, for the first channel that has data.
					     _Favorite_CH_Program = new Byte[fav_all_days.Length][][];
					     _Favorite_CH_Code = new int[fav_all_days.Length][][];
					     _Favorite_CH_Date = new int[fav_all_days.Length];
					  }
								 					
					for(int d=0; d < fa_n ; d++)
					{
					  // session marks that this channel's header has not yet been written for this
					  // day.
					  session = true;
					  int k = IndexOfValue(favDays[d],fav_all_days);

					  // Resumes the day's list built by earlier channels, so each day page
					  // collects the favorites of all channels.
					  if(_Favorite_CH_Program != null && _Favorite_CH_Program[k] != null)
					  {
				       EntryTexts = ToVector(_Favorite_CH_Program[k]);
				       EntryCodes = ToVector(_Favorite_CH_Code[k]);
					  }
					  
					  _Favorite_CH_Date[k] = favDays[d];
					  int en = IndexOfValue(favDays[d],da);
					  int glen = chPrograms[en].Length;
					  
					  for(int g=0; g < glen ; g++)
					  {
					   Byte[] progg=chPrograms[en][g];
					   int progg_time = ParseTimeToMinutes(progg);
					   // A program matches a favorite when day, channel and start minutes equal
					   // the favorite's fields 0, 1 and 2; all five favorite fields become the
					   // entry code.
					   for(int fg=_FavoriteCode.Length, fg2=0; fg2 < fg ; fg2++)
					   {
					       int[] favorite_code=_FavoriteCode[fg2];
						   if(favorite_code[0]== favDays[d]
						   && favorite_code[1]== r
						   && favorite_code[2]== progg_time)
						   {

							if(session)
							{
							   session=false;
						       EntryTexts.addElement(FONTencode(ResourceLoader.LoadEmbeddedString(9358)+_Name[r]));
							   int[] headerCode = new int[5];
							   headerCode[1]=r;
							   EntryCodes.addElement(headerCode);
							}
						
						    EntryTexts.addElement(progg);
						    int[] programCode = new int[5];
					        programCode[0]=favorite_code[0];
					        programCode[1]=favorite_code[1];
							programCode[2]=favorite_code[2];
						    programCode[3]=favorite_code[3];
						    programCode[4]=favorite_code[4];
							
						    EntryCodes.addElement(programCode);

						   }
					   
					   }
					  }
					  
					 
					  // The day's entries are stored back in slot k and the vectors emptied for
					  // the next day. A scanned day with no match stores an empty array, not null.
					  int entryCount=EntryTexts.size();
					  _Favorite_CH_Program[k] = new Byte[entryCount][];
					  EntryTexts.copyInto(_Favorite_CH_Program[k]);
					  EntryTexts.removeAllElements();
					  _Favorite_CH_Code[k] = new int[entryCount][];
					  EntryCodes.copyInto(_Favorite_CH_Code[k]);
					  EntryCodes.removeAllElements();
						
				    }
				   PageIndex = -1;
			       if(_Favorite_CH_Program != null)
				   {

				     // Moves non-null day slots to the front and leaves PageIndex at the last
				     // filled index. For example, slots [A, null, B] become [A, B, B] with
				     // PageIndex 1; trailing slots keep their old values.
				     for(int lll = _Favorite_CH_Program.Length, kkk=0; kkk < lll ; kkk++)
					 {
				       if(_Favorite_CH_Program[kkk] != null)
					   {
					         PageIndex++;
					         _Favorite_CH_Program[PageIndex] = _Favorite_CH_Program[kkk];
					         _Favorite_CH_Code[PageIndex] = _Favorite_CH_Code[kkk];
					         _Favorite_CH_Date[PageIndex] = _Favorite_CH_Date[kkk];
					   }
				     }
				   
					 if(PageIndex > -1 )
					 {
					   	 ShowFavorites();
						 CurrentState = StateFavorites;
						 Repaint(true);
					 }
					 
				   }
				   
				}
	
				// With no page, control returns to ReturnState, or to the channel-load screen when
				// ReturnState is the favorites view itself, and IsFavoritesMissing is flagged.
				if(PageIndex < 0)
				{
				  if(ReturnState != StateFavorites)
				     ChangeState(ReturnState);
                  else
				  {
				     BuildLoadScreen();
				     this.ReturnState = this.CurrentState = StateChannelLoad;
				  }

					 IsFavoritesMissing = true;
					 Repaint(true);
				}
				break;
				
	///////////////////////////////////////////////
	//         NET DOWNLOAD
	/////////////////////////////////////////////			
				case WorkDownload:
				IsWorking = false;
				// list collects the names of channels whose response had no Content-Length header.
				List<string> list = new List<string>(_Selected == null ? 1 : _Selected.Length);
				SetProgress(100);
				Repaint(true);
				UpdateProgress("Конект", 2);

				// current_request selects the target: 0 makes one request per selected channel, 3
				// the open channel, 1 news, 4 the channel list, and any other value the icon
				// archive. Only 0 loops more than once.
				int req_len = current_request==0 ? _Selected.Length : 1;
		
				HttpWebRequest net;
				HttpWebResponse respon = null;
				
				try
				{
				 for(int fj=0; fj < req_len && IsBuilding ; fj++)
				 {
					if(IsDownloadCancelled) break;   

					string new_req="";
					string fn_req;
					if(current_request==0 || current_request==3)
					{
					   _Current_Channel = current_request==0 ? _Selected[fj] : _Current_Channel;
				       new_req = ChannelId[_Current_Channel].ToString();
				       string _date = _Date[_Current_Channel];   

				       // The program URL carries the app version, the channel's stored date as r,
				       // the channel id as c, &tv when option[13] is 1, and o=p.
				       fn_req = ProgramUrl + 
				       AppVersion+ "&r=" + _date + "&c=" + new_req + (Int32.Parse(option[13]) == 1 ? "&tv" : "") 
					   + "&o=p" ;
					   
				    }
				    else if(current_request==1)
					   fn_req = NewsUrl;
					else if(current_request==4)
					   fn_req = ListUrl;
					else
					   fn_req = IconsUrl;

					if(IsDownloadCancelled) break;

					net = (HttpWebRequest)WebRequest.Create(fn_req);
					net.Method = "GET";
					net.ContentType = "text/plain";
					net.UserAgent = ResourceLoader.LoadEmbeddedString(9498);
					respon = (HttpWebResponse)net.GetResponse();
					
					// For program requests the X-replase header is parsed as an integer; a missing
					// or non-numeric value throws into the catch below. A value above newsID is
					// stored, sets new_news and leaves the loop, so news is fetched after the
					// method ends.
					if(current_request==0 || current_request==3)
					{
					    int n0 = Int32.Parse(respon.Headers.Get("X-replase"));
		  
					    if(n0 > newsID)
					    {
						   new_news=true;
						   newsID = n0;
						   break;
					    }
					}

					MemoryStream ms = new MemoryStream();
					if(IsDownloadCancelled) break;

					UpdateProgress(fj != 0 ? LoadingText+fj+"/"+req_len : "Получение ответа "
					, 3);
					if(IsDownloadCancelled) break;

					System.IO.Stream rs = respon.GetResponseStream();
					string content_lenn = respon.Headers.Get("Content-Length");
					// A missing Content-Length counts as 0 here.
					int cont_len = content_lenn == null ? 0 : Int32.Parse(content_lenn);
					if(IsDownloadCancelled) break;
					
					if(cont_len > 0)
					{
					   string dataDate=ResourceLoader.LoadEmbeddedString(9614);
					   if(current_request==0 || current_request==3)
					      dataDate=respon.Headers.Get("X-Compress");
					   
					   UpdateProgress(fj != 0 ? LoadingText+fj+"/"+req_len : "Загрузка "
					   , 4);

					    // The body is read in about len_for_100Parts chunks, at most 130, which
					    // also sets the progress range. For example, 1000 bytes give a 7-byte
					    // buffer and 50 bytes a 1-byte buffer.
					    int len_for_100Parts = (cont_len>=130) ? 130 : cont_len;

					    SetProgress(len_for_100Parts);
					   if(IsDownloadCancelled) break;

					   UpdateProgress(LoadingText+fj+"/"+req_len
					    , 5);

                        // Progress stages 2 to 5 were used above, so chunk steps continue from 6
                        // and advance once per read.
                        int update_part=5;
					    Byte[] buffer = new Byte[cont_len/len_for_100Parts];
						int bytesRead = rs.Read(buffer,0,buffer.Length);

						while(bytesRead > 0)
						{
							if(IsDownloadCancelled) break;
						   update_part++;
						   UpdateProgress(LoadingText+fj+"/"+req_len
						    , update_part);
						
						   ms.Write(buffer,0,bytesRead);
   
						   bytesRead = rs.Read(buffer,0,buffer.Length);
						}

					    buffer = ms.ToArray();
					    if(IsDownloadCancelled) break;

                        SetStatusText(LoadingText+(fj+1)+"/"+req_len);

							// Program data is inflated and stored through StoreDownloadedChannel,
							// then option[0] is set to 1 and records 2, 1 and 6 are saved.
							if(!IsDownloadCancelled && (current_request==0 || current_request==3))
							{	
                                   StoreDownloadedChannel(buffer,new_req,_Current_Channel,dataDate);
							   
					               option[0]="1";
					               SaveRecord(2);
					               SaveRecord(1);
					               SaveRecord(6);							   
							}
							else if(current_request==1)
							{
								// After news, the open channel becomes 100000, the value that
								// makes a search cover all selected channels today.
								_Current_Channel = 100000;
								
								LoadNewsText(buffer);
								SaveRecord(1);
							}
							else if(current_request==4)
							{
							   LoadChannelList(buffer);
							   SaveRecord(2);
							   SaveRecord(6);
							}
							else
						    {
								SaveZipPackage(buffer);
						    }
					    
					}
					else if(content_lenn != null)
					{
						if(current_request==0 || current_request==3)
						   _Status[_Current_Channel] = 3;
						   
					   _Date[_Current_Channel] = ResourceLoader.LoadEmbeddedString(9744);
					}
					else
					{
					   // With no Content-Length at all, the channel's name goes on the rejected
					   // list.
					   list.Add(_Name[_Current_Channel]+" не имеет программу");
					}

				    // traff adds up the announced body sizes of all responses.
				    traff+= cont_len;
				    
				       ms.Close();
				       
				       rs.Close();
				    
				    if(respon != null)
					   respon.Close();
				 }
				}
				catch(Exception er1)
				{
				  // Any failure sets the error text and marks the download cancelled, which the
				  // end of the method turns into IsDownloadInterrupted.
				  SetErrorMessage(er1);
				  IsDownloadCancelled=true;
				}
				finally
				{
				  // The closing steps run even after an error: the sound, then the news screen or
				  // channel list screen when that download was not cancelled.
				  if(respon != null) respon.Close();
				  PlayCompletionSound();
				  if(current_request==1 && !IsDownloadCancelled)
				  {
		              ReturnState = StateChannelDay;
		              BuildNewsScreen();
		              CurrentState = StateNews;
		              WorkKind = WorkDone;
					  Repaint(true);
				  }
				  else if((current_request==4 || current_request==5) && !IsDownloadCancelled)
				  {
				      BuildChannelListScreen();
				      CurrentState = StateChannelList;
				      WorkKind = WorkDone;
				      Repaint(true);
				  }
				  else
				  {					  
					 // Rejected channel names are joined into RejectedText with no separator, and
					 // a flag is set for showing it.
					 if(list != null && list.Count > 0)
					 {
						 RejectedText = "Не принят:\n";
						 for(int ls=0; ls < list.Count; ls++)
						 {
						    RejectedText +=list[ls];
						 }
						 allert_no_prog_buff = true;
					 }
			    Delay(500);

				// The else belongs to the inner if. Without new news, a return to the channel-day
				// view reopens the channel at menu_line; otherwise the menu selection is reset and
				// the now-on-air load starts. With new news neither runs.
				if(!new_news)
				if(ReturnState == StateChannelDay)
				{
				   CurrentState = StateNone;
   				   OpenChannel(_Selected[menu_line]);
			    }
			    else
			    {
				   menu_line = -1;
				   SelectedMenuLine = -1;
				   _Current_Channel = 100000;
				   this.StartLoadNowOnAir();
		        }
			    }
				}		
			   break;
		 }
		 // Shared exit for every job: clears the busy flags before the final repaint.
		 IsWorking = false;
         this.IsLoadingPrograms = false;
		 // A cancelled or failed download is reported as interrupted. Otherwise a newer news id
		 // seen during the download starts StartLoading(1).
		 if(IsDownloadCancelled)
		 {
		  IsDownloadCancelled = false;
		 IsDownloadInterrupted=true;
		 }
		 else if(this.new_news)
		 {
		    this.new_news = false;
		    this.StartLoading(1);
		 }
		 
		 Repaint();
		
		 }
		
		/// <summary>
		/// Inflates the compressed body and marks the channel status 2, so the list jobs will load
		/// it. It records the date from the X-Compress header, clears the channel's favorites, and
		/// writes the inflated bytes on a new thread under the channel id as the file name.
		/// </summary>
		private void StoreDownloadedChannel(byte[] data, string fileName, int channel, string dataDate) 
		{
          byte[] buffer = Inflate(data);
		
		  _Status[channel]= 2;
		  _Date[channel] = dataDate;
		  ClearFavorite(channel);
		  
		  new System.Threading.Thread(() => SaveProcess(fileName, buffer)).Start();


		}

		/// <summary>
		/// Replaces any existing file of that name in the Logo folder under the home path. It runs
		/// on its own thread when called from StoreDownloadedChannel, so the write may finish after
		/// the caller moves on.
		/// </summary>
		public void SaveProcess(string saveFileName, byte[] saveBuffer)
		{
		     string fileName = FileStore.getInstance().GetHomePath()+"/Logo/"+saveFileName;
			 if (System.IO.File.Exists(fileName)) 
             System.IO.File.Delete(fileName);
		  
             System.IO.FileStream stream = System.IO.File.OpenWrite(fileName);
             stream.Write(saveBuffer, 0, saveBuffer.Length);
             stream.Close();
		
		}
		/// <summary>
		/// Inflates the archive and writes it as img.zip in the Logo folder, then extracts its
		/// entries there and deletes the temporary archive. SaveBuffer is cleared once the write is
		/// done.
		/// </summary>
		private void SaveZipPackage(byte[] byteArr)
		{
		    Cursor.Current = Cursors.WaitCursor;
   	
			SaveBuffer = Inflate(byteArr);
			
			string fn = "img.zip";
			string fileName = FileStore.getInstance().GetHomePath()+"/Logo/"+ fn;
		
            if (System.IO.File.Exists(fileName)) 
                System.IO.File.Delete(fileName);

            DataStream = System.IO.File.OpenWrite(fileName);
            DataStream.Write(SaveBuffer, 0, SaveBuffer.Length);
            DataStream.Close();
            
			SaveBuffer = null;
						
			ExtractZipEntries(fileName);

			if(System.IO.File.Exists(fileName)) 
                System.IO.File.Delete(fileName);
			
		}
		/// <summary>
		/// Entries rejected by IsRelativeEntryName are skipped, and every other entry is extracted
		/// to the Logo folder joined with its name in the archive. The archive is closed in finally
		/// even when an extraction throws.
		/// </summary>
		private void ExtractZipEntries(string fileName)
		{
				ZipStorer zip = ZipStorer.Open(fileName, FileAccess.Read);
				try
				{
					List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();
					ZipStorer.ZipFileEntry entry;
					
					string fp = FileStore.getInstance().GetHomePath()+"/Logo/";
					
					for(int i=0; i < dir.Count; i++)
					{
					   entry = dir.ElementAt(i);
					   string Filename = entry.FilenameInZip;
					   if(!IsRelativeEntryName(Filename))
					      continue;
					   zip.ExtractFile(entry, fp+Filename);
					}
				}
				finally
				{
					zip.Close();
				}
		}
		/// <summary>
		/// Rejects null, empty and rooted names, and any name whose segments, split on either
		/// slash, include '..'. For example, 'a/../b' is rejected and 'a/b.png' is kept.
		/// </summary>
		private static bool IsRelativeEntryName(string name)
		{
		   if(name == null || name.Length == 0 || Path.IsPathRooted(name))
		      return false;
		   string[] parts = name.Split('/', '\\');
		   for(int i=0; i < parts.Length; i++)
		   {
		      if(parts[i] == "..")
		         return false;
		   }
		   return true;
		}
		private void LoadNewsText(byte[] byteArr)
		{
		  // Splits the news body on '|' into news_text.
		  news_text = ByteArr2ByteArr(byteArr,'|');
		}
		private void LoadChannelList(byte[] byteArr)
		{
		  // The body is a flat list of id and name pairs, so 6 items give 3 channels. Known ids
		  // keep their name, date, status and time shift. New ids take the listed name with status
		  // 0 and shift 0. The new arrays replace the channel tables and _Size, and
		  // RebuildSelection runs afterwards.
		  string[] str = str2array(ByteArrayToString(byteArr));
		  int len = str.Length;
		  int tmp = len/2;
		  int kk=0;
		  int hh=0;
		  
		  string[] names = new string[tmp];
		  int[] ids = new int[tmp];
		  string[] udates = new string[tmp];
		  int[] statuses = new int[tmp];
		  int[] timeshifts = new int[tmp];
		  
		  while(kk < len)
		  {
				ids[hh]=Int32.Parse(str[kk]);
		      bool have = false;
				int kj=0;
				for(; kj < _Size; kj++)
				{
				  if(ChannelId[kj]==ids[hh])
				  {
				     have=true;
				     break;
				  }
				}
				
				if(have)
				{
				   names[hh] = _Name[kj];
				   udates[hh] = _Date[kj];
				   statuses[hh] = _Status[kj];
				   timeshifts[hh] = _TimeShift[kj];
				   				   
				}
				else
				{
				   names[hh] =	str[kk+1];
				   udates[hh] = ResourceLoader.LoadEmbeddedString(9926);
				   statuses[hh] = 0;
				   timeshifts[hh] = 0;
				}
				 
				 kk+=2;
			     hh++;
		  }

		  _Size   = tmp; 
	      _Name   = names; 
	      ChannelId     = ids;
	      _Date   = udates;
		  _Status = statuses;
		  _TimeShift = timeshifts;

		  RebuildSelection();
		}
		
	    private void PlayCompletionSound()
		{
		  // Setting option[1] to 1 enables the completion sound.
		  if(Int32.Parse(option[1]) == 1)
		     TSound.PlaySound(FileStore.getInstance().GetHomePath()+@"\wavs\msg1.wav");
		}
		
		public void HideApp()
		{
		 // Finds the window titled TVControlP and passes 6, the Win32 minimize command, to
		 // ShowWindow.
		 IntPtr h = FindWindow(null, "TVControlP");
		 ShowWindow(h,6);
		}

		
		
		private void OnTrayIconClick(Object sender, System.EventArgs e)
		{
		 // Hides the window titled TVControlP with the Win32 hide command 0, then shows this form.
		 IntPtr h = FindWindow(null, "TVControlP");
	     ShowWindow(h, 0);
		 Show();
		}
		
		
		private void CreateTrayIcon()
		{
		// The tray icon is created once; later calls keep the existing icon and its click handler.
		if (TrayIcon == null)
		{
			TrayIcon = new NotifyIcon();
			TrayIcon.Click += new System.EventHandler(OnTrayIconClick);
		}
                                
		}

		private void SetErrorMessage(Exception exception)
		{
			// The text is chosen by substrings of the exception message: socket and web failures
			// get a prefixed explanation, and anything else shows the message alone. IsErrorShown
			// is set in every case.
			string Message = exception.Message;
			if(Message.IndexOf("SA_SocketException") > -1)
			{
			    ErrorMessage = "Потеря связи "+Message+"\n\nСоедие и попробуйте вновь...";
            }
			else if(Message.IndexOf("WebException") > -1)
			{
			    ErrorMessage = "WEB ошибка "+Message+"\n\nНе удалось подключиться к интернет...";
             }
			else	
			{
			    ErrorMessage = exception.Message;
			}
			IsErrorShown=true;
		}
		
		private int GetProgramCount(int result_process)
		{
	     // Number of programs on the first day of the _tmp arrays (result 1) or of the open
	     // channel's arrays (any other value). It is 0 when the arrays or their first day are
	     // missing.
	     Byte[][][] pr=null;
	     if(result_process==1)
			 pr = _CH_Program_tmp;
		 else
			 pr = _CH_Program;
			
		  if(pr==null || pr[0]==null)
		  return 0;
		  return pr[0].Length; 
		}
		

		private int[] FilterDatesByCodes(int[] Days, int[] favoriteDays)
		{
		  // Keeps the favorite day codes that also occur in Days, in favoriteDays order, passing
		  // them through strings in a Vector.
		  int[] commonDays = null;
		  Vector vDays = new Vector();
		  int len = favoriteDays.Length;
		  for(int i=0; i < len; i++)
		  {
		     int favDay = favoriteDays[i];
		     if(ArrayContainsValue(favDay,Days))
			 {
			   vDays.addElement(favDay.ToString());
			 }
		  }
		  
		  len = vDays.size();
		  commonDays = new int[len];
		  for(int i=0; i < len; i++)
		  {
		     commonDays[i] = Int32.Parse((string)vDays.elementAt(i));
		  }
		  
		  return commonDays;
		}
		
		private bool ArrayContainsValue(int k, int[] ff)
		{
		   bool found = false;
		   int len = ff.Length;
		   for(int i=0; i < len; i++)
		   {
		      if(ff[i]==k)
			  {
			     found = true;
				 break;
			  }
		   }
		   return found;
		}
		
		private int IndexOfValue(int k, int[] ff)
		{
		   // Linear search that returns the first matching position, or -1 when k is absent.
		   int index=-1;
		   int len = ff.Length;
		   for(int i=0; i < len; i++)
		   {
		      if(ff[i]==k)
			  {
			     index=i;
				 break;
			  }
		   }
		   
		   return index;
		}
		
		private int[] GetDistinctFavoriteColumn(int selected)
		{
		  // Distinct values of column selected across _FavoriteCode, in first-seen order; the
		  // result is null when there are no favorites.
		  int[] allDays = null;
		  Vector days = new Vector();
		  if(_FavoriteCode != null)
		  {
		     int len1 = _FavoriteCode.Length;
		     for(int i=0; i < len1; i++)
		     {
		       int pp = _FavoriteCode[i][selected];
		       if(days.indexOf(pp) == -1)
		          days.addElement(pp);
		     }
		     
		     len1 = days.size();
		     allDays = new int[len1];
		     for(int i=0; i < len1; i++)
		     {
		        allDays[i] = (int)days.elementAt(i);
		     }
		  }
		  
		  return allDays;
		}

		private bool IsFavorite(int[] v)
		{
		  // True when some favorite has the same day, channel and start minutes as the first three
		  // fields of v.
		  bool found = false;
		  if(_FavoriteCode != null)
		  {
		     int len=_FavoriteCode.Length;
		     for(int i=0; i < len; i++)
		     {
			    int[] kk = _FavoriteCode[i];
				if(v[0]==kk[0])
				{
				  if(v[1]==kk[1])
				  {
				     if(v[2]==kk[2])
		             {
				       found=true;
				       break;
				     }
				  }
			     }
			 }
		  }
		  
		  return found;
		 }
		 
		 private bool IsReminder(int[] v)
		{
		  // Same three-field match as IsFavorite, checked against the reminder table.
		  bool found = false;
		  if(_ReminderCode != null)
		  {
		     int len=_ReminderCode.Length;
		     for(int i=0; i < len; i++)
		     {
			    int[] kk = _ReminderCode[i];
				if(v[0]==kk[0])
				{
				  if(v[1]==kk[1])
				  {
				     if(v[2]==kk[2])
		             {
				       found=true;
				       break;
				     }
				  }
			     }
			 }
		  }
		  
		  return found;
		 }


		private void BuildChannelEntries(int pr_len, int rsp, int co)
		{
			// Scans pr_len days of channel co for programs containing SearchText. Result 1 reads
			// the _tmp arrays and any other value reads the open channel's arrays. Each day with a
			// match gets one header, and all headers share this single code array.
			int[] headerCode=new int[5];
			headerCode[1]=co;
			
			for(int i=0; IsBuilding && i < pr_len; i++)
			{
				bool change = true;
				Byte[][] pr=rsp==1?_CH_Program_tmp[i]:_CH_Program[i];
				int pr_lenn = pr.Length;
				
				for(int ii=0; IsBuilding && ii < pr_lenn; ii++)
				{
				   if(ContainsText(pr[ii],SearchText))
				   {
				    if(change)
					{
                        // The day code plus 13560, multiplied by 86400000 milliseconds per day,
                        // gives the value handed to the date formatter.
                        dateFormat.setDateToFormated((((rsp==1?_CH_Date_tmp[i]:_CH_Date[i])+13560)*86400000L));
						EntryTexts.addElement(FONTencode(ResourceLoader.LoadEmbeddedString(10290)+_Name[co]+" за "+dateFormat.GetFormatedDate(12)));
						EntryCodes.addElement(headerCode);
						change = false;
					}
					
					Byte[] byteProg=pr[ii];
					EntryTexts.addElement(byteProg);

					int startTime= ParseTimeToMinutes(byteProg);
					int endTime = startTime+15;
					if(pr_lenn > ii+1)
					{
						Byte[] nextProgram = pr[ii+1];
						endTime = ParseTimeToMinutes(nextProgram);
					}
					int[] entryCode = new int[5];
					entryCode[0]=rsp==1?_CH_Date_tmp[i]:_CH_Date[i];
					entryCode[1]=co;
					entryCode[2]=startTime;
					// [3] holds the first loaded day's code, unlike the now-on-air list, which
					// leaves it 0.
					entryCode[3]=rsp==1?_CH_Date_tmp[0]:_CH_Date[0];
					entryCode[4]=endTime;
					EntryCodes.addElement(entryCode);
				   }
				}

				// The count includes everything accumulated so far, including earlier channels, so
				// the screen appears after the first match and is refreshed after each later day.
				int pr_len_new = EntryTexts.size();
				if(pr_len_new > 0)
				{
				    IsSearchFound = true;
					ProgramTexts=new Byte[pr_len_new][];
					EntryTexts.copyInto(ProgramTexts);
					ProgramCodes=new int[EntryCodes.size()][];
					EntryCodes.copyInto(ProgramCodes);

					BuildProgramListScreen();
					CurrentState = StateSearchResults;
					
					if(SearchScope==0)
					   SetStatusText(ResourceLoader.LoadEmbeddedString(10302));
					else
					  Repaint();
				}
			}
		
		}
		
		private byte[] GetProgramData(int result_process, int index_of_prog)
		{
           // Returns the program at index_of_prog on the first day, using the same array choice as
           // GetProgramCount, or null when the arrays, the day or the entry are missing.
           Byte[][][] pr = null;
 	       if(result_process == 1)
		       pr = _CH_Program_tmp;
		   else
		       pr = _CH_Program;
			
		  if(pr==null || pr[0]==null || pr[0][index_of_prog]==null)
		  return null;
		  return pr[0][index_of_prog];
		}
	

		}//OUTS
	}//NAMESPACE
