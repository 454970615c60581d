/*
 * Gives game savers Save and Load hooks; the link-match branch also turns its board's tile types
 * into one comma-separated string for its subclasses to use.
 */
using UnityEngine;

public abstract class GameSaver {

	public abstract void Save();

	public abstract void Load();


	public abstract class LinkGame : GameSaver{
		public GameSystem_LinkMatch game;

		protected string EncodeBoard() {
			//Get our board
			var TempBoard = this.game._tiles;
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			// Walks 5 rows of 7 tiles, with the column index varying fastest, giving 35 values.
			for (int y=0; y<5; y++) {
				for (int i=0; i<7; i++) {
					builder.Append(TempBoard[i, y]._type);
					builder.Append(',');
				}
			}
			// Removes the comma after the last tile.
			builder.Length-=1;
			return ThreadSave.SetValue(builder.ToString());
		}

		protected void DecodeBoard() {

		}
	}

	public sealed class Normal : LinkGame {
		public override void Save(){
		}
		public override void Load(){
		}
	}

	public sealed class GuildBoss : LinkGame{
		public override void Load(){
		}
		public override void Save(){
		}
	}

}
