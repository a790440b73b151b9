using System;

namespace BRAND
{
	// 受信バッファの実装 (FIFO) ///////////////////////////////////////
	public class FiFoBuffer
	{
		private byte [] m_buf;
		private int m_size;		// バッファサイズ
		private int m_read;		// 読み出しポインタ
		private int m_write;	// 書き込みポインタ
		private int m_count;	// 有効データ数

		public FiFoBuffer() {}
		public FiFoBuffer(int size)
		{
			FiFoFlush(size);
		}
		
		// 内部データをフラッシュ
		public void FiFoFlush(int size)
		{
			// The array is only ever replaced to grow, so a smaller size keeps the larger array
			// and uses just its first size bytes.
			if (m_buf == null || m_buf.Length < size) { m_buf = new byte [size]; }
			m_size = size;
			m_read = m_write = m_count = 0;
		}
		
		// データ取得
		public byte FiFoRead()
		{
			if (m_buf == null) { throw new Exception(); }	// 初期化してないよ
			if (m_count == 0) { throw new Exception(); }	// データがありません
			// The index wraps just before it is used, so it can sit at m_size between calls.
			if (m_read == m_size) { m_read = 0; }
			m_count--;
			return m_buf [m_read++];
		}
		
		// データ書き込み
		public void FiFoWrite(byte x)
		{
			if (m_buf == null) { throw new Exception(); }		// 初期化してないよ
			if (m_count >= m_size) { throw new Exception(); }	// バッファに空きがありません
			if (m_write == m_size) { m_write = 0; }
			m_buf [m_write++] = x;
			m_count++;
		}
		// 大量データ書き込み
		public void FiFoWrite(byte [] x, int n)
		{
			if (m_buf == null) { throw new Exception(); }		// 初期化してないよ
			// Bytes written before the buffer fills stay queued when the exception is thrown.
			for (int i = 0; i < n; i++)
			{
				if (m_count >= m_size) { throw new Exception(); }	// バッファに空きがありません
				if (m_write == m_size) { m_write = 0; }
				m_buf [m_write++] = x [i];
				m_count++;
			}
		}
		
		public int FiFoCount { get { return m_count; } }	// 有効データ数を問い合わせる
	}

	/// <summary>
	/// Values are single bits that can be OR'd together, except the separator and line-ending
	/// fields, which are small numbers held inside a masked bit range.
	/// </summary>
	[FlagsAttribute]
	public enum CfgFlag : uint
	{
		CFG_DEC_POINT		= 0x00000001, // 10進数データの小数点表示
		CFG_INITIALIZED		= 0x00000002, // 初期化済みフラグ
		CFG_KBUF_TYPE		= 0x00000004, // ログ用バッファの機能 種別
		CFG_KBUF_GLP		= 0x00000008, // ログ用バッファの機能 GLP 
		CFG_KBUF_SERNO		= 0x00000010, // ログ用バッファの機能 シリアル番号
		CFG_KBUF_UCAL		= 0x00000020, // ログ用バッファの機能 UCAL
		CFG_KBUF_TIME		= 0x00000040, // ログ用バッファの機能 編集時刻
		CFG_KBUF_DATE		= 0x00000080, // ログ用バッファの機能 編集日付
		CFG_CONNECT_DEV		= 0x00000100, // キーボード接続装置コード
		CFG_FILE_DIALOG		= 0x00000200, // ファイル保存ダイアログのオプション
		CFG_KBUF_ONLINE		= 0x00000400, // 各編集とほぼ実時刻処理
		CFG_ALARM_ON		= 0x00000800, // アラームタイマ機能
		CFG_LV_CLEARED		= 0x00001000, // 起動時表データクリア
		CFG_TOOLTIP_OFF		= 0x00002000, // ツールヒントを表示しない
		CFG_TOPMOST			= 0x00004000, // 作業ウインドウの型
		CFG_AUTO_OPEN		= 0x00008000, // アプリケーションの型
		// データ部の区切り文字
		CFG_COL_INDEX		= 0x00070000, // 区切り文字インデックス
		CFG_COL_TAB			= 0x00000000, // 区切り文字種別 TAB
		CFG_COL_SEMI		= 0x00010000, // 区切り文字種別 ;
		CFG_COL_SPACE		= 0x00020000, // 区切り文字種別 SPACE
		// ホストへのデータ送信文字
		CFG_LINE_INDEX		= 0x00700000, // 送信文字インデックス
		CFG_LINE_R_N		= 0x00000000, // 送信文字種別 CR CR LF
		CFG_LINE_R			= 0x00100000, // 送信文字種別 CR CR
		CFG_LINE_N			= 0x00200000, // 送信文字種別 CR LF
		CFG_LINE_N_R		= 0x00300000, // 送信文字種別 CR LF CR
	}
}
