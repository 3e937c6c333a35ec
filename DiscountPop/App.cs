/*
 * Start of the DiscountPop tool. Each option is /name:value and optional; an absent one keeps the
 * default DataGen's field comments give, and an absent connection string or file name is passed as
 * null so DataGen keeps its own. The exit code is 0 on success, 1 when Run fails (its message goes
 * to standard error) and 2 for an unknown option.
 */
namespace DiscountPop {
	using System;
	using System.Collections;

	internal class App {
		const String Usage = "usage: DiscountPop [/campconn:CONN] [/esconn:CONN] [/customers:2] [/campaigns:7] [/discounts:164] [/pagegroups:6] [/targetgroups:11] [/targetexprs:20] [/productexprs:15] [/pgperdisc:5] [/tgperdisc:4] [/exprperdisc:4] [/orderlevel:10] [/qtycond:70] [/dollaraward:50] [/shipping:50] [/sql:FILE] [/nopop] [/cleanup]";

		// option values by name, without the leading slash
		static Hashtable opts = new Hashtable();

		static int Num( String name, int def ) {
			if ( opts.Contains( name ) )
				return Int32.Parse( (String)opts[name] );
			return def;
		}

		[STAThread]
		static int Main( String[] args ) {
			foreach ( String arg in args ) {
				int colon = arg.IndexOf( ':' );
				String name = ( colon < 0 ? arg : arg.Substring( 0, colon ) ).ToLower();
				if ( !name.StartsWith( "/" ) || Usage.IndexOf( "[" + name + ( colon < 0 ? "]" : ":" ) ) < 0 ) {
					Console.Error.WriteLine( Usage );
					return 2;
				}
				opts[name.Substring( 1 )] = ( colon < 0 ? "" : arg.Substring( colon + 1 ) );
			}

			try {
				DataGen gen = new DataGen( (String)opts["campconn"], (String)opts["esconn"],
					Num( "customers", 2 ), Num( "campaigns", 7 ), Num( "discounts", 164 ),
					Num( "pagegroups", 6 ), Num( "targetgroups", 11 ), Num( "targetexprs", 20 ),
					Num( "productexprs", 15 ), Num( "pgperdisc", 5 ), Num( "tgperdisc", 4 ),
					Num( "exprperdisc", 4 ), Num( "orderlevel", 10 ), Num( "qtycond", 70 ),
					Num( "dollaraward", 50 ), Num( "shipping", 50 ), (String)opts["sql"],
					!opts.Contains( "nopop" ), opts.Contains( "cleanup" ) );
				gen.Run();
			}
			catch ( Exception e ) {
				Console.Error.WriteLine( e.Message );
				return 1;
			}
			return 0;
		}
	} // class
} // namespace
