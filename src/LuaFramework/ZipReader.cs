/*
 * Reads single entries out of a zip archive on disk into byte arrays or UTF-8 strings. ZipReader
 * keeps one open ZipFile and reuses a 2048-byte read buffer and a MemoryStream for decompression.
 * WWWZip takes an opened ZipReader and decompresses one entry inside its constructor, so it is
 * already finished when a coroutine yields on it. WWWZip borrows the reader's read buffer, so both
 * must run on the same thread and not overlap.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text;
using UnityEngine;

namespace LuaFramework {
    public class ZipReader {

        /// <summary>
        /// Null means no archive is open; every lookup checks this and returns false or null
        /// instead of throwing.
        /// </summary>
        private ZipFile zipFile = null;
        /// <summary>
        /// Created lazily by GetBuffer, reused for every read and dropped by Close.
        /// </summary>
        private byte[] readBuffer = null;
        /// <summary>
        /// Created lazily by GetDecompressMemory and shared by all ReadFileToByteArray calls on
        /// this reader.
        /// </summary>
        private Stream decompressStream = null;

        public ZipReader( string path ) {
            Open( path );
        }

        /// <summary>
        /// Finalizer, so the archive is released even if Close is never called.
        /// </summary>
        ~ZipReader() {
            Close();
        }

        public void Open( string path ) {

            // Closing first releases any previously opened archive and its scratch buffers before
            // the new one replaces it.
            Close();
            zipFile = new ZipFile( path );
        }

        public void Close() {

            if( decompressStream != null ) {
                decompressStream.Close();
            }

            if( zipFile != null ) {
                zipFile.Close();
            }

            decompressStream = null;
            readBuffer = null;
            zipFile = null;
        }

        public bool Opened() {
            return null != zipFile;
        }

        public bool Exists( string file ) {

            if( zipFile == null ) {
                return false;
            } else {
                // The second argument makes the name match ignore case; -1 means no entry matched.
                return zipFile.FindEntry( file, true ) != -1;
            }
        }

        public ZipEntry GetFileEntry( string filename ) {

            if( zipFile == null ) {
                return null;
            } else {
                return zipFile.GetEntry( filename );
            }
        }

        public ZipFile GetZipFile() {
            return zipFile;
        }

        public byte[] GetBuffer() {

            if( readBuffer == null ) {
                // The 2048-byte size sets how much compressed data each read loop pass handles.
                readBuffer = new byte[2048];
            }

            return readBuffer;
        }

        public System.IO.Stream GetDecompressMemory() {

            if( decompressStream == null ) {
                decompressStream = new MemoryStream();
            }

            // Only the position is rewound, not the length; ReadFileToByteArray empties the stream
            // itself when it finishes.
            decompressStream.Position = 0;
            return decompressStream;
        }

        public byte[] ReadFileToByteArray( string file ) {
            ZipEntry ze = null;

            // The assignment inside the condition only runs when an archive is open, so ze is
            // non-null past this check.
            if( zipFile == null || (ze = zipFile.GetEntry( file )) == null ) {
                Debug.LogError( "--->ReadFileToByteArray error entry not found" );
                return null;
            }

            Stream reader = zipFile.GetInputStream( ze );
            Stream ms = GetDecompressMemory();
            byte[] readBuffer = GetBuffer();
            int length;

            try {
                // Copies in chunks until Read returns 0; a 5000-byte entry takes passes of 2048,
                // 2048 and 904 bytes.
                while( true ) {

                    length = reader.Read( readBuffer, 0, readBuffer.Length );

                    if( length > 0 ) {
                        ms.Write( readBuffer, 0, length );
                    } else {
                        break;
                    }
                }

                ms.Position = 0;
                // The result is a fresh array, so callers keep it after the shared stream is
                // emptied.
                byte[] buffer = new byte[ms.Length];
                ms.Read( buffer, 0, buffer.Length );

                return buffer;
            } finally {
                // Resetting Position alone keeps the old length. After a 5000-byte file, a 3000-byte
                // file would otherwise report Length 5000, so the stream is emptied here, also when
                // a read throws.
                ms.SetLength( 0 );
                reader.Close();
            }
        }

        public string ReadFileToString( string file ) {

            byte[] buffer = ReadFileToByteArray( file );

            if( buffer != null ) {
                // Null from ReadFileToByteArray, meaning no archive or no entry, passes through as
                // null.
                return System.Text.Encoding.UTF8.GetString( buffer );
				
            }
		
            return null;
        }




    }



    /// <summary>
    /// Finishes all its work in the constructor; on failure error holds a message and bytes stays
    /// null.
    /// </summary>
    public class WWWZip : CustomYieldInstruction, IDisposable {

        string errorText;
        bool isDone = false;
        byte[] filedata = null;



        public WWWZip ( ZipReader zipReader , string filename ) {
			
			if(zipReader == null || !zipReader.Opened()){
				errorText = "zipfile not loaded";              //  zip加载失败，未找到file
				isDone = true;
				return;
			}

			ZipFile zipFile = zipReader.GetZipFile();
			ZipEntry ze = null;
			
			if(zipReader == null || (ze = zipFile.GetEntry( filename )) == null ) {
				errorText = "entry not found";             //  zip中未找到file实体
				isDone = true;
				return;
			}
			
			Stream reader = zipFile.GetInputStream( ze );    // 根据文件章节实体 获取压缩流
			// A new stream per instance, unlike ZipReader's shared one, so the data outlives the
			// reader's next read.
			Stream ms = new MemoryStream();
			byte[] readBuffer = zipReader.GetBuffer();
			int length;


			// 将压缩流读取通过ms 进行解压缩，获取byte数组
			while( true ) {

				length = reader.Read( readBuffer, 0, readBuffer.Length );    // 将reader字段中数据读取到 readBuffer字段对应的buffer中

				if( length > 0 ) {
					ms.Write( readBuffer, 0, length );  // 将 readBuffer 数据写入到ms中
				} else {
					break;
				}
			}

			ms.Position = 0;
			filedata = new byte[ms.Length];
            ms.Read( filedata, 0, filedata.Length );  // 从ms 中读取数据到filedata中		    

			ms.Close();
			reader.Close();
			// Every path through the constructor ends with isDone true unless it throws.
			isDone = true;              // 已经解压完成
		}

		/// <summary>
		/// A coroutine yielding this object does not wait, because decompression has already
		/// completed.
		/// </summary>
		public override bool keepWaiting { 
            get { return !isDone; } 
        }

		/// <summary>
		/// Clears references only; nothing here holds the archive open.
		/// </summary>
		public void Dispose(){
			errorText = null;
			filedata = null;
        }

		public byte[] bytes { 
            get { return filedata; } 
        }

		public string text { 
            get { return Encoding.UTF8.GetString(filedata); } 
        }


		/// <summary>
		/// Null on success; set only by the two early returns in the constructor.
		/// </summary>
		public string error { 
            get { return errorText; } 
        }








    }



}
