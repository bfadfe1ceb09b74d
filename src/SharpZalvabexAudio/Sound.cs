/*
 * Wraps a natively loaded wave sound and one playing sound-effect voice, and passes every native
 * call through Common.callPInvoke or callPInvokeFunc. A Sound holds a reference to the native wave
 * data from load or fromNative until Release, while sePlayerId tracks the current voice and is -1
 * when there is none. Pan, volume, tempo and 3D position are cached in fields. They are applied to
 * a live voice at once and reapplied each time play gets a new voice. pause records a position
 * that the next play seeks to, and the static methods act on the shared sound system rather than
 * on one instance.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabex;
using SharpZalvabexBase;
using SharpZalvabexMath;

namespace SharpZalvabexAudio {
	public class Sound {
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundWaveSoundRef(IntPtr wavesound);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundWaveSoundUnref(IntPtr wavesound);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexSoundWaveSoundLoadSound(byte[] path);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundStopSE(int sePlayerId, float fadeout);

		[DllImport("zalvabexCore.dll")]
		static extern UInt32 zalvabexSoundPauseSE(int sePlayerId);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundWaveSoundSetLoopPosition(IntPtr wavesound, int start, int end);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSetSEBalance(int sePlayerId, float val);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSetSEVolume(int sePlayerId, float val);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSetSESpeed(int sePlayerId, float val);

		[DllImport("zalvabexCore.dll")]
		static extern UInt32 zalvabexSoundWaveSoundGetFrameCount(IntPtr wavesound);

		[DllImport("zalvabexCore.dll")]
		static extern UInt32 zalvabexSoundWaveSoundGetSamplingRate(IntPtr wavesound);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexSoundWaveSoundGetChannelCount(IntPtr wavesound);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemSetListenerMatrix(Matrix4 mtx);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemSetDistanceScaleMaxDistance(float distance);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemInitializeSETypeCount(int[] list, int listCount);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemSetSEPosition(int sePlayerId, Vector3 position);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexSoundSoundSystemGetLoopCount(int sePlayerId);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundWaveSoundGetWaveform(IntPtr wavesound, [Out] Int16[] buffer);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexSoundGetSEId(IntPtr wavesound, int typeIndex, int surroundMode, int volumeRollOffType, float minimumDistance, float maximumDistance);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundPlaySE(int sePlayerId);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundPlaySE3D(int sePlayerId, Vector3 position);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemSetLoopCount(int sePlayerId, int count);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexSoundSoundSystemSeekPosition(int sePlayerId, UInt32 pos);

		[DllImport("zalvabexCore.dll")]
		static extern bool zalvabexSoundCheckAndRecoverSoundDeviceIfNeeded();

		/// <summary>
		/// Id of the active voice from zalvabexSoundGetSEId; -1 means no voice. stop and pause
		/// reset it to -1, after which the setters only cache their values.
		/// </summary>
		private int sePlayerId = -1;
		/// <summary>
		/// Position reported by zalvabexSoundPauseSE; zero means there is nothing to resume.
		/// </summary>
		private UInt32 pausePos = 0;
		private int typeIndex;
		private float pan;
		private float volume = 1.0f;
		private float tempo;
		private bool loop;
		/// <summary>
		/// Set by setPosition and never cleared, so once true every play uses the 3D play call with
		/// x, y and z.
		/// </summary>
		private bool is3D;
		private float x;
		private float y;
		private float z;
		/// <summary>
		/// Native wave sound handle; IntPtr.Zero when never loaded or after Release, which makes
		/// play, setLoopInfo and the waveform getters return early.
		/// </summary>
		private IntPtr _native = IntPtr.Zero;

		public void Release() {
			// Makes a second Release do nothing, since the handle is cleared after the single
			// unref.
			if(_native == IntPtr.Zero) return;
			Common.callPInvoke(() => {
				zalvabexSoundWaveSoundUnref(_native);
				_native = IntPtr.Zero;
			});
		}

		public static Sound load(string path) {
			// The path is converted by StringConv.convert for the native loader; a zero handle
			// makes load return null instead of throwing.
			IntPtr data = Common.callPInvokeFunc(() => {
				return zalvabexSoundWaveSoundLoadSound(StringConv.convert(path));
			});
			if(data != IntPtr.Zero) {
				Sound s = new Sound();
				s._native = data;

				// Adds the reference this instance owns, which is balanced by the unref in
				// Release.
				Common.callPInvoke(() => {
					zalvabexSoundWaveSoundRef(data);
				});

				s.pan = 0.0f;
				s.volume = 1.0f;
				s.tempo = 1.0f;

				return s;
			}

			return null;
		}
		
		public IntPtr getNativePtr() {
			return _native;
		}
		
		/// <summary>
		/// Wraps an existing handle and adds its own reference, so the caller's reference is left
		/// untouched.
		/// </summary>
		public static Sound fromNative(IntPtr nativePtr) {
			if(nativePtr == IntPtr.Zero) return null;
			
			Sound s = new Sound();
			s._native = nativePtr;
			
			Common.callPInvoke(() => {
				zalvabexSoundWaveSoundRef(nativePtr);
			});
			
			s.pan = 0.0f;
			s.volume = 1.0f;
			s.tempo = 1.0f;
			
			return s;
		}
		/// <summary>
		/// Reuses the loop flag and type index stored by the last full play call; on a fresh
		/// instance these are false and 0.
		/// </summary>
		public bool play(SurroundMode surroundMode, VolumeRollOffType volumeRollOff, float minimumDistance, float maximumDistance) {
			return play(loop, typeIndex, surroundMode, volumeRollOff, minimumDistance, maximumDistance);
		}
		public bool play(bool loop, int typeIndex, SurroundMode surroundMode, VolumeRollOffType volumeRollOff, float minimumDistance, float maximumDistance) {
			if(_native == IntPtr.Zero) return false;
			
			this.typeIndex = typeIndex;
			// Read before stop, because stop clears pausePos.
			UInt32 resumePos = pausePos;
			
			// まずは止める
			stop();
			
			Common.callPInvoke(() => {
				// Gets a new voice and pushes the cached pan, volume and tempo to it, so values
				// set while stopped take effect on this play.
				sePlayerId = zalvabexSoundGetSEId(_native, typeIndex, (int)surroundMode, (int)volumeRollOff, minimumDistance, maximumDistance);
				
				zalvabexSoundSetSEBalance(sePlayerId, pan);
				zalvabexSoundSetSEVolume(sePlayerId, volume);
				zalvabexSoundSetSESpeed(sePlayerId, tempo);
			});
			
			this.loop = loop;
			// The loop count is set only for a valid voice id.
			if(sePlayerId >= 0 && loop) {
				// 裏の再生数を設定して、無限ループさせる
				Common.callPInvoke(() => {
					zalvabexSoundSoundSystemSetLoopCount(sePlayerId, 0);
				});
			}
			
			// Example: after setPosition(new Vector3(1, 2, 3)), play passes (1, 2, 3) to the 3D
			// call instead of the plain one.
			if (is3D) {
				Common.callPInvoke(() => {
					zalvabexSoundPlaySE3D(sePlayerId, new Vector3(x, y, z));
				});
			} else {
				Common.callPInvoke(() => {
					zalvabexSoundPlaySE(sePlayerId);
				});
			}

			// Resumes from the position returned by pause; the stop above has cleared pausePos, so
			// only the play right after a pause seeks.
			if (sePlayerId >= 0 && resumePos > 0) {
				Common.callPInvoke(() => {
					zalvabexSoundSoundSystemSeekPosition(sePlayerId, resumePos);
				});
			}
			// True only when the native side returned a voice id of zero or more.
			return sePlayerId >= 0;
		}
		public void stop() {
			// Cleared first, so a stop between pause and play discards the resume position.
			pausePos = 0;
			if(sePlayerId >= 0) {
				Common.callPInvoke(() => {
					// Zero fade-out, so the voice stops immediately.
					zalvabexSoundStopSE(sePlayerId, 0.0f);
				});
				sePlayerId = -1;
			}
		}
		public void pause() {
			if(sePlayerId >= 0) {
				//  マルチスレッド行ってると分かれたりするので、まとめておく。
				Common.callPInvoke(() => {
					// Clearing the id means later setters only cache their values until play gets
					// a new voice.
					pausePos = zalvabexSoundPauseSE(sePlayerId);
					sePlayerId = -1;
				});
			}
		}

		public void setLoopInfo(int start, int end) {
			if(_native == IntPtr.Zero) return;
			Common.callPInvoke(() => {
				zalvabexSoundWaveSoundSetLoopPosition(_native, start, end);
			});
		}
		
		public void setPan(float pan) {
			this.pan = pan;
			if(sePlayerId >= 0) {
				Common.callPInvoke(() => {
					zalvabexSoundSetSEBalance(sePlayerId, pan);
				});
			}
		}
		public void setVolume(float volume) {
			this.volume = volume;
			if(sePlayerId >= 0) {
				Common.callPInvoke(() => {
					zalvabexSoundSetSEVolume(sePlayerId, volume);
				});
			}
		}
		
		public void setTempo(float tempo) {
			this.tempo = tempo;
			if(sePlayerId >= 0) {
				Common.callPInvoke(() => {
					zalvabexSoundSetSESpeed(sePlayerId, tempo);
				});
			}
		}
		
		public float getPan() { return pan; }
		public float getVolume() { return volume; }
		public float getTempo() { return tempo; }
		
		public void setPosition(Vector3 pos) {
			is3D = true;
			x = pos.x;
			y = pos.y;
			z = pos.z;
			
			if(sePlayerId >= 0) {
				Common.callPInvoke(() => {
					zalvabexSoundSoundSystemSetSEPosition(sePlayerId, pos);
				});
			}
		}

		public bool isPlaying() {
			return Common.callPInvokeFunc(() => {
				// Treats a native loop count of zero for the current id as playing.
				return zalvabexSoundSoundSystemGetLoopCount(sePlayerId) == 0;
			});
		}

		public bool isAvailable() {
			return _native != IntPtr.Zero;
		}
		
		public Int16[] getWaveform() {
			if(_native == IntPtr.Zero) return null;
			
			return Common.callPInvokeFunc(() => {
				// The buffer length is frames times channels; for example, 1000 frames of stereo
				// gives 2000 Int16 samples, which the native call fills.
				Int16[] buf = new Int16[zalvabexSoundWaveSoundGetFrameCount(_native) * zalvabexSoundWaveSoundGetChannelCount(_native)];
				zalvabexSoundWaveSoundGetWaveform(_native, buf);
				return buf;
			});
		}

		public uint getSamplingRate() {
			if (_native == IntPtr.Zero) return 0;
			
			return Common.callPInvokeFunc(() => {
				return zalvabexSoundWaveSoundGetSamplingRate(_native);
			});
		}

		public int getChannelCount() {
			if (_native == IntPtr.Zero) return 0;
			
			return Common.callPInvokeFunc(() => {
				return zalvabexSoundWaveSoundGetChannelCount(_native);
			});
		}
		
		public static void initializeSETypeCount(int[] seCounts) {
			Common.callPInvoke(() => {
				// Sends the array together with its length; a null array throws at seCounts.Length
				// inside the callback.
				zalvabexSoundSoundSystemInitializeSETypeCount(seCounts, seCounts.Length);
			});
		}
		

		public static void setListenerMatrix(Matrix4 mtx) {
			Common.callPInvoke(() => {
				zalvabexSoundSoundSystemSetListenerMatrix(mtx);
			});
		}
		

		public static void setDistanceScaleMaxDistance(float distanceOfZeroVolume) {
			Common.callPInvoke(() => {
				zalvabexSoundSoundSystemSetDistanceScaleMaxDistance(distanceOfZeroVolume);
			});
		}

		public static bool checkAndRecoverSoundDeviceIfNeeded() {
			return Common.callPInvokeFunc(() => {
				// Returns the native result unchanged.
				return zalvabexSoundCheckAndRecoverSoundDeviceIfNeeded();
			});
		}
	}
}
