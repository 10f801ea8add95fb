/*
 * Holds a device configuration as public fields: four general settings, then size, facing, depth
 * and dpi strings with an enabled flag for each of the currency, ticket, check and generic
 * document media, plus a lone flag for slips. The default constructor fills every string with an
 * empty string and every flag with false, the copy constructor copies each field from another
 * instance, and ToLower normalises the case of every string field in place.
 */
using System;

namespace iFX_SimpleDocAPI
{
	// This class is used to pass current device configuration for all media types 
	// between implementation and API.
	// WARNING: if you change any member name or type, change corresponding inside ConfigDevice function.
	public class API_DevCfg
	{
		// If change any constructors, change ConfigDevice function also.
		public			API_DevCfg()
						{
							// Empty strings rather than null let ToLower run on a freshly built
							// instance without a NullReferenceException.
							AutoStart		= "";
							Currency		= "";
							Mode			= "";
							Speed			= "";
							
							CurrencyEnabled	= false;
							CurrencySize	= "";
							CurrencyFacing	= "";
							CurrencyDepth	= "";
							CurrencyDpi		= "";

							TicketEnabled	= false;
							TicketSize		= "";
							TicketFacing	= "";
							TicketDepth		= "";
							TicketDpi		= "";

							CheckEnabled	= false;
							CheckSize		= "";
							CheckFacing		= "";
							CheckDepth		= "";
							CheckDpi		= "";

							GenDocEnabled	= false;
							GenDocSize		= "";
							GenDocFacing	= "";
							GenDocDepth		= "";
							GenDocDpi		= "";

							SlipEnabled		= false;
						}
		public			API_DevCfg(API_DevCfg cfg)
						{
							// Copies each field one by one; strings are immutable, so sharing them
							// with cfg lets no change to one instance show in the other. A null
							// cfg throws NullReferenceException at the first read.
							AutoStart		= cfg.AutoStart;
							Currency		= cfg.Currency;
							Mode			= cfg.Mode;
							Speed			= cfg.Speed;
							
							CurrencyEnabled	= cfg.CurrencyEnabled;
							CurrencySize	= cfg.CurrencySize;
							CurrencyFacing	= cfg.CurrencyFacing;
							CurrencyDepth	= cfg.CurrencyDepth;
							CurrencyDpi		= cfg.CurrencyDpi;

							TicketEnabled	= cfg.TicketEnabled;
							TicketSize		= cfg.TicketSize;
							TicketFacing	= cfg.TicketFacing;
							TicketDepth		= cfg.TicketDepth;
							TicketDpi		= cfg.TicketDpi;

							CheckEnabled	= cfg.CheckEnabled;
							CheckSize		= cfg.CheckSize;
							CheckFacing		= cfg.CheckFacing;
							CheckDepth		= cfg.CheckDepth;
							CheckDpi		= cfg.CheckDpi;

							GenDocEnabled	= cfg.GenDocEnabled;
							GenDocSize		= cfg.GenDocSize;
							GenDocFacing	= cfg.GenDocFacing;
							GenDocDepth		= cfg.GenDocDepth;
							GenDocDpi		= cfg.GenDocDpi;

							SlipEnabled		= cfg.SlipEnabled;
						}
		public	void	ToLower()
						{
							// String.ToLower without arguments uses the current culture, so
							// results can differ by locale for some letters. Each string field
							// must be non-null, because the public fields can be set to null and
							// would then throw here; the five flags are left as they are.
							AutoStart		= AutoStart.ToLower();
							Currency		= Currency.ToLower();
							Mode			= Mode.ToLower();
							Speed			= Speed.ToLower();

							CurrencySize	= CurrencySize.ToLower();
							CurrencyFacing	= CurrencyFacing.ToLower();
							CurrencyDepth	= CurrencyDepth.ToLower();
							CurrencyDpi		= CurrencyDpi.ToLower();

							TicketSize		= TicketSize.ToLower();
							TicketFacing	= TicketFacing.ToLower();
							TicketDepth		= TicketDepth.ToLower();
							TicketDpi		= TicketDpi.ToLower();

							CheckSize		= CheckSize.ToLower();
							CheckFacing		= CheckFacing.ToLower();
							CheckDepth		= CheckDepth.ToLower();
							CheckDpi		= CheckDpi.ToLower();

							GenDocSize		= GenDocSize.ToLower();
							GenDocFacing	= GenDocFacing.ToLower();
							GenDocDepth		= GenDocDepth.ToLower();
							GenDocDpi		= GenDocDpi.ToLower();
						}
		/// <summary>
		/// Any field added here must also be set in both constructors and, if it is a string,
		/// lowered in ToLower, or it stays null in new and copied instances.
		/// </summary>
		public  string		AutoStart;
		public	string		Currency;
		public	string		Mode;
		public	string		Speed;

		public	bool		CurrencyEnabled;
		public	string		CurrencySize;
		public	string		CurrencyFacing;
		public	string		CurrencyDepth;
		public	string		CurrencyDpi;

		public	bool		TicketEnabled;
		public	string		TicketSize;
		public	string		TicketFacing;
		public	string		TicketDepth;
		public	string		TicketDpi;

		public	bool		CheckEnabled;
		public	string		CheckSize;
		public	string		CheckFacing;
		public	string		CheckDepth;
		public	string		CheckDpi;

		public	bool		GenDocEnabled;
		public	string		GenDocSize;
		public	string		GenDocFacing;
		public	string		GenDocDepth;
		public	string		GenDocDpi;

		/// <summary>
		/// Unlike the other media, slips have only this flag and no size, facing, depth or dpi
		/// settings.
		/// </summary>
		public	bool		SlipEnabled;
	}
}
