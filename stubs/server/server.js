// Stand-in for the game's server: a plain stand-in that lets the client run. One process on 127.0.0.1
// serves the bootloader, the media (bootstrap file, catalogue, blank placeholder images and sounds),
// the HTTP API (POST /api/<area>/<action>) and socket.io for the poker rooms; players are kept in memory.
// Settings: PORT (3010), MIN_VERSION_CODE (19), BLOCKED_LOGINS (comma-separated login ids, e.g. device ids,
// whose players are suspended), START_CHIPS (20000), JOINED_AGO (0: seconds since a new player joined), and
// for the poker rooms NPC_DELAY, NEXT_HAND_DELAY (ms), SOCKET_CLOSE_AFTER (s) and SEED (the same deals every run).
// Poker is a plain hand script, not the game's rules: the other seats are NPCs of the catalogue, and the
// winner is the player with the highest cards.
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const querystring = require('querystring');

const { Server } = require('socket.io');

const PORT = Number(process.env.PORT || 3010);
const MIN_VERSION_CODE = Number(process.env.MIN_VERSION_CODE || 19);
const BLOCKED_LOGINS = (process.env.BLOCKED_LOGINS || '').split(',').filter(Boolean);
const NPC_DELAY = Number(process.env.NPC_DELAY || 1500);           // ms an NPC takes to move
const NEXT_HAND_DELAY = Number(process.env.NEXT_HAND_DELAY || 8000); // ms from the end of a hand to the next
const SOCKET_CLOSE_AFTER = Number(process.env.SOCKET_CLOSE_AFTER || 0); // s after which the server closes a room link (0: never)
const START_CHIPS = Number(process.env.START_CHIPS || 20000);        // chips of a new player
const JOINED_AGO = Number(process.env.JOINED_AGO || 0);               // s since a new player joined (hourly bonus, rate prompt)
let seed = Number(process.env.SEED || 0);                             // with a seed, the same deals every run
const random = () => {
  if (!seed) return Math.random();
  seed = (seed * 1103515245 + 12345) % 2147483648;
  return seed / 2147483648;
};

const catalogue = JSON.parse(fs.readFileSync(path.join(__dirname, 'catalogue.json'), 'utf8'));
const items = {};
const groups = {};
(function index(list) {
  for (const group of list) {
    groups[group.group_name] = group;
    for (const item of group.items) items[item.item_id] = item;
    index(group.sub_groups);
  }
})(catalogue.groups);

const blankPng = Buffer.from('iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=', 'base64');
const blankWav = (() => {
  const data = Buffer.alloc(800); // 0.1 s of silence, 8 kHz mono 8-bit
  const head = Buffer.alloc(44);
  head.write('RIFF', 0); head.writeUInt32LE(36 + data.length, 4); head.write('WAVEfmt ', 8);
  head.writeUInt32LE(16, 16); head.writeUInt16LE(1, 20); head.writeUInt16LE(1, 22);
  head.writeUInt32LE(8000, 24); head.writeUInt32LE(8000, 28); head.writeUInt16LE(1, 32); head.writeUInt16LE(8, 34);
  head.write('data', 36); head.writeUInt32LE(data.length, 40);
  return Buffer.concat([head, data]);
})();

const now = () => Math.floor(Date.now() / 1000);

// ---- players ----
const users = {};   // uid -> player
const logins = {};  // "<login type>:<login id>" -> uid
let lastUid = 1000;

function newUser(login) {
  const uid = 'u' + (++lastUid);
  const user = users[uid] = newUserRecord(uid, 'Player ' + lastUid);
  user.stats.c = START_CHIPS;
  user.primary = login;
  user.info.tj = user.info.rtt = now() - JOINED_AGO;
  user.info.pcd = String(100000000 + lastUid); // the referral code
  user.settings.stpn = '1';
  link(user, login);
  return user;
}

function link(user, login) {
  logins[login] = user.uid;
  user.accounts[login] = { n: user.info.n, osn: 'Android', osv: '', tla: now(), uk: login };
}

// What other players see of a player.
const shared = (u) => ({ uid: u.uid, stats: u.stats, info: u.info, achievements: u.achievements });

// "<type>:<id>::<proof>::" -> "<type>:<id>"; the proof (a hash or a token) is not checked.
const loginOf = (key) => String(key || '').split('::')[0];

// ---- API ----
const api = {
  'items/get': () => ({ status: 's', data: catalogue }),

  'user/get': (p) => {
    const login = loginOf(p.UIDKey);
    let user = users[logins[login]];
    const created = !user;
    if (created) user = newUser(login);
    user.accounts[login].tla = now();
    if (BLOCKED_LOGINS.includes(login.split(':')[1])) user.info.blk = '1';
    const room = rooms[user.info.rmid];
    if (!room || !seatOf(room, user.uid)) user.info.rmid = '';
    return {
      status: 's', _newin: created ? 1 : 0, server_time: now(), _rooms: room && user.info.rmid ? [roomRecord(room, user.uid)] : [],
      _auth: { t: user.token, u: user.uid, u1: '' }, uid: user.uid,
      stats: user.stats, info: user.info, achievements: user.achievements,
      offers: user.offers, settings: user.settings, accounts: user.accounts,
    };
  },

  'user/check_sync': () => ({ status: 's' }),

  'user/get_shared': (p) => ({
    status: 's',
    _lsui: String(p.uids || '').split(',').filter((uid) => users[uid]).map((uid) => shared(users[uid])),
  }),

  'push/register': (p, user) => {
    user.push_id = p.id;
    return { status: 's' };
  },

  'accounts/update_info': (p, user) => {
    const data = JSON.parse(p.data || '{}');
    const account = user.accounts[data.uk];
    if (!account) return { status: 'f', err: 'nof' };
    account.e = data.e;
    account.n = decodeURIComponent(String(data.n || '').replace(/\+/g, ' '));
    account.osn = data.osn;
    return { status: 's', _lacct: user.accounts };
  },

  'edit_profile/update_name': (p, user) => {
    const name = String(p.n || '').trim();
    if (!name) return { status: 'f', err: 'invn' };
    if (name === user.info.n) return { status: 'f', err: 'ns' };
    if (Object.values(users).some((u) => u !== user && u.info.n === name)) return { status: 'f', err: 'usne' };
    user.info.n = name;
    return { status: 's', _lui: { n: name } };
  },

  'edit_profile/reset_avatar': (p, user) => {
    const value = String(p.v || '');
    let avh;
    if (value.startsWith('item:')) {
      if (!items[value.slice(5)]) return { status: 'f', err: 'inv' };
      avh = value;
    } else if (value.startsWith('fb:')) {
      if (!user.accounts[value]) return { status: 'f', err: 'inv' };
      avh = value;
    } else if (/^[^@\s]+@[^@\s]+$/.test(value)) {
      avh = crypto.createHash('md5').update(value.trim().toLowerCase()).digest('hex');
    } else {
      return { status: 'f', err: 'inv' };
    }
    user.info.avh = avh;
    user.info.av = avh === value ? '' : value;
    return { status: 's', _lui: { avh: user.info.avh, av: user.info.av } };
  },
};

// ---- poker rooms ----
const rooms = {};   // room id -> room
let lastRoom = 0;
let io;             // the socket.io server

const gameConf = (name) => groups.GAME_CONFIGS.items.find((i) => i.name === name).C.v;
const tableOf = (room) => items[room.tbid];
const blinds = (room) => tableOf(room).C.mbl.split('/').map(Number);
const host = () => 'http://127.0.0.1:' + PORT + '/socket.io/';
const seatOf = (room, uid) => Object.keys(room.seats).find((sid) => room.seats[sid] && room.seats[sid].u === uid);
const isNpc = (uid) => uid.startsWith('npc:');

function newRoom(tbid) {
  const table = items[tbid];
  const room = {
    id: 'r' + (++lastRoom), tbid, token: crypto.randomBytes(6).toString('hex'), evc: 0,
    seats: {}, game: idleGame(), dealer: -1, sockets: new Set(), timer: null,
  };
  for (let i = 0; i < Number(table.C.mpc); i++) room.seats['s' + i] = null;
  // The NPCs of the catalogue take every other seat, up to three of them.
  groups.NPCS.items.slice(0, Math.min(3, Math.floor(Number(table.C.mpc) / 2))).forEach((npc, n) => {
    room.seats['s' + (2 * n + 1)] = { u: 'npc:' + npc.item_id, c: Number(table.C.mnbi) * 5 };
  });
  rooms[room.id] = room;
  return room;
}

function idleGame() {
  return { p: {}, moves: [], tblcrds: [], ps: 0 };
}

// The room as one player sees it: only that player's own cards.
function roomData(room, uid) {
  const sid = seatOf(room, uid);
  const game = Object.assign({}, room.game, { crds: {} });
  delete game.deck; delete game.hole; delete game.bets; delete game.acted; delete game.turn; delete game.stage;
  if (sid && room.game.hole && room.game.hole[sid]) game.crds[sid] = room.game.hole[sid];
  return { seats: room.seats, game };
}

function roomRecord(room, uid) {
  return { id: room.id, stats: { evc: room.evc }, info: { tbid: room.tbid, rmtk: room.token }, data: roomData(room, uid) };
}

// Sends a room_update to everyone linked to the room, but not on a link told to close; a function message is made for each viewer.
function broadcast(room, message, only) {
  if (!only) room.evc++;
  for (const socket of room.sockets) {
    if (socket.closing || (only && socket.uid !== only)) continue;
    const msg = typeof message === 'function' ? message(socket.uid) : message;
    socket.emit('room_update', only ? msg : Object.assign({ evc: room.evc }, msg));
  }
}

function later(room, ms, step) {
  clearTimeout(room.timer);
  room.timer = setTimeout(() => {
    try { step(); } catch (e) { console.error(e); }
  }, ms);
}

function sit(room, user, buyin) {
  const sid = Object.keys(room.seats).find((s) => !room.seats[s]);
  room.seats[sid] = { u: user.uid, c: buyin };
  user.stats.c -= buyin;
  user.info.rmid = room.id;
  user.info.tbid = room.tbid;
  broadcast(room, { a: 'j', sid, sd: room.seats[sid] });
  return sid;
}

// Starts a hand soon when none is running.
function wake(room) {
  if (!room.game.turn) later(room, 1000, () => startHand(room));
}

function leave(room, user) {
  const sid = seatOf(room, user.uid);
  user.info.rmid = '';
  if (!sid) return;
  user.stats.c += room.seats[sid].c;
  if (room.game.p[sid]) room.game.p[sid].s = 'fld';
  room.seats[sid] = null;
  delete room.game.p[sid];
  broadcast(room, { a: 'l', sid });
  if (room.game.turn === sid) nextTurn(room);
}

const seated = (room) => Object.keys(room.seats).filter((sid) => room.seats[sid]);
const inHand = (room) => Object.keys(room.game.p).filter((sid) => room.game.p[sid].s !== 'fld');
const canAct = (room) => inHand(room).filter((sid) => room.game.p[sid].s !== 'ali');

function startHand(room) {
  // NPCs who lost their chips buy in again.
  for (const sid of seated(room)) {
    const seat = room.seats[sid];
    if (isNpc(seat.u) && seat.c === 0) {
      seat.c = Number(tableOf(room).C.mnbi) * 5;
      broadcast(room, { a: 'bis', sid, sd: seat });
    }
  }
  const players = seated(room).filter((sid) => room.seats[sid].c > 0);
  if (players.length < 2 || !players.some((sid) => !isNpc(room.seats[sid].u))) {
    room.game = idleGame();
    return;
  }
  const deck = [];
  for (let n = 1; n <= 52; n++) deck.splice(Math.floor(random() * (deck.length + 1)), 0, n);
  room.dealer = (room.dealer + 1) % players.length;
  const order = players.slice(room.dealer).concat(players.slice(0, room.dealer));
  const game = { p: {}, moves: [], tblcrds: [], ps: 0, deck, hole: {}, bets: {}, acted: {}, stage: 0 };
  for (const sid of order) {
    game.p[sid] = { s: '' };
    game.hole[sid] = [deck.pop(), deck.pop()];
    game.bets[sid] = 0;
  }
  game.order = order;
  game.sbl = order[1 % order.length];
  game.bbl = order[2 % order.length];
  room.game = game;
  const [small, big] = blinds(room);
  pay(room, game.sbl, Math.min(small, room.seats[game.sbl].c), 'sb');
  pay(room, game.bbl, Math.min(big, room.seats[game.bbl].c), 'bb');
  broadcast(room, (uid) => ({ a: 'nh', data: roomData(room, uid) }));
  addGameAction(room, { a: 'nh' });
  for (const sid of order) {
    const uid = room.seats[sid].u;
    if (!isNpc(uid)) broadcast(room, { a: 'nhcrd', data: { crds: game.hole[sid] } }, uid);
  }
  game.turn = game.bbl;
  nextTurn(room);
}

function pay(room, sid, chips, action) {
  room.seats[sid].c -= chips;
  room.game.bets[sid] += chips;
  room.game.moves.push({ sid, c: chips, a: action });
}

const highestBet = (room) => Math.max(...Object.values(room.game.bets));

// The turn passes to the next player who can act; the round ends when everyone has acted and the bets are even.
function nextTurn(room) {
  const game = room.game;
  if (inHand(room).length < 2) return endHand(room);
  const actors = canAct(room);
  const even = actors.every((sid) => game.bets[sid] === highestBet(room));
  if (actors.length === 0 || (even && actors.every((sid) => game.acted[sid]))) return endRound(room);
  const order = game.order;
  let at = order.indexOf(game.turn);
  let sid;
  do { sid = order[++at % order.length]; } while (!actors.includes(sid));
  game.turn = sid;
  const stack = room.seats[sid].c;
  const call = highestBet(room) - game.bets[sid];
  const minRaise = blinds(room)[1];
  let a;
  if (call === 0) a = stack > minRaise ? 'ch' : 'chali';
  else a = stack > call ? 'cl' : 'ali';
  const opt = { a, ts: now(), mra: stack, c: call };
  game.p[sid] = { s: 'p', opt };
  broadcast(room, { a: 'p', sid, opt });
  const uid = room.seats[sid].u;
  const linked = [...room.sockets].some((socket) => socket.uid === uid);
  // A turn that found the player's links all closing is told again on the next link.
  room.missed = linked && ![...room.sockets].some((socket) => socket.uid === uid && !socket.closing);
  if (!linked && !isNpc(uid)) {
    // A player with no link to the room (the game closed) checks or folds at once.
    later(room, NPC_DELAY, () => move(room, sid, call === 0 ? 'ch' : 'fld'));
  } else if (isNpc(uid)) {
    later(room, NPC_DELAY, () => {
      broadcast(room, { a: 'npcp', sid });
      move(room, sid, call === 0 ? 'ch' : call <= stack / 4 ? 'cl' : 'fld');
    });
  } else {
    // A player who does not move in time folds, or checks when nothing is to call.
    later(room, Number(gameConf('PWD')) * 1000, () => move(room, sid, call === 0 ? 'ch' : 'fld'));
  }
}

function move(room, sid, action, raise) {
  const game = room.game;
  if (game.turn !== sid) return false;
  const seat = room.seats[sid];
  const call = highestBet(room) - game.bets[sid];
  if (action === 'ch' && call > 0) action = 'cl';
  const chips = { ch: 0, fld: 0, cl: Math.min(call, seat.c), rs: Math.min(Math.max(Number(raise) || 0, call), seat.c), ali: seat.c }[action];
  if (chips === undefined) return false;
  if (action !== 'fld' && chips === seat.c) action = 'ali';
  pay(room, sid, chips, action);
  if (action === 'rs' || action === 'ali') game.acted = {};
  game.acted[sid] = true;
  game.p[sid] = { s: action };
  broadcast(room, { a: 'nm', move: { a: action, sid }, pd: game.p[sid], sid, sd: seat, c: game.bets[sid] });
  later(room, Math.min(300, NPC_DELAY), () => nextTurn(room));
  return true;
}

function endRound(room) {
  const game = room.game;
  for (const sid of Object.keys(game.bets)) {
    game.ps += game.bets[sid];
    game.bets[sid] = 0;
  }
  game.acted = {};
  game.stage++;
  if (game.stage > 3) return endHand(room);
  if (canAct(room).length < 2) {
    while (game.tblcrds.length < 5) game.tblcrds.push(game.deck.pop());
    game.stage = 4;
    return endHand(room);
  }
  const deal = game.stage === 1 ? 3 : 1;
  for (let n = 0; n < deal; n++) game.tblcrds.push(game.deck.pop());
  for (const sid of canAct(room)) game.p[sid] = { s: '' };
  broadcast(room, (uid) => ({ a: 'nr', data: roomData(room, uid), tblcrds: game.tblcrds, ps: game.ps, stg: ['', 'Flop', 'Turn', 'River'][game.stage] }));
  addGameAction(room, { a: 'tc', c: game.tblcrds.slice() });
  game.turn = game.order[game.order.length - 1];
  later(room, Math.min(800, 2 * NPC_DELAY), () => nextTurn(room));
}

// The plain choice of a winner: the highest cards in hand (by rank, then the other card).
const rank = (card) => (card - 1) % 13;
const strength = (cards) => Math.max(...cards.map(rank)) * 13 + Math.min(...cards.map(rank));

function endHand(room) {
  const game = room.game;
  clearTimeout(room.timer);
  for (const sid of Object.keys(game.bets)) {
    game.ps += game.bets[sid];
    game.bets[sid] = 0;
  }
  const left = inHand(room);
  const showdown = left.length > 1;
  const winner = left.sort((a, b) => strength(game.hole[b]) - strength(game.hole[a]))[0];
  const won = game.ps;
  room.seats[winner].c += won;
  const w = { [winner]: { w: won, scr: 1, sd: room.seats[winner] } };
  if (showdown) w[winner].crds = game.hole[winner].map(String);
  const opcrds = {};
  if (showdown) for (const sid of left) opcrds[sid] = game.hole[sid];
  for (const sid of Object.keys(game.p)) {
    const user = users[room.seats[sid] && room.seats[sid].u];
    if (!user) continue;
    user.stats.xp += sid === winner ? 20 : 10;
    if (sid === winner) {
      user.stats.wc += 1;
      user.stats.bw = Math.max(user.stats.bw, won);
    }
  }
  const bin = seated(room).filter((sid) => room.seats[sid].c === 0);
  room.game = idleGame();
  broadcast(room, (uid) => ({ a: 'eoh', data: roomData(room, uid), ps: won, w, opcrds, bin }));
  addGameAction(room, { a: 'w', w: Object.assign({ u: room.seats[winner].u }, w[winner]) });
  recordWin(room, room.seats[winner].u, won);
  later(room, NEXT_HAND_DELAY, () => startHand(room));
}

function roomFor(user, params) {
  if (params.rmid) return rooms[params.rmid];
  const table = items[String(params.tbid).replace('item:', '')];
  if (!table) return null;
  return Object.values(rooms).find((r) => r.tbid === table.item_id && (seatOf(r, user.uid) || Object.values(r.seats).includes(null)))
    || newRoom(table.item_id);
}

Object.assign(api, {
  'rooms/join': (p, user) => {
    const room = roomFor(user, p);
    if (!room) return { status: 'f', err: 'nor' };
    const table = tableOf(room);
    if (p.buyin !== undefined) {
      const buyin = p.buyin === 'min' ? Number(table.C.mnbi) : Number(p.buyin);
      const sid = seatOf(room, user.uid);
      if (buyin > user.stats.c) return { status: 'f', err: 'dbue' };
      if (sid) {
        user.stats.c -= buyin;
        room.seats[sid].c += buyin;
        broadcast(room, { a: 'bis', sid, sd: room.seats[sid] });
      } else if (!Object.values(room.seats).includes(null)) {
        return { status: 'f', err: 'arb' };
      } else {
        sit(room, user, buyin);
      }
      // A new player's hand starts once the game has linked to the room (socket join).
      if ([...room.sockets].some((socket) => socket.uid === user.uid)) wake(room);
    }
    return { status: 's', rmid: room.id, host: host(), _rooms: [roomRecord(room, user.uid)], _ls: { c: user.stats.c } };
  },

  'rooms/leave': (p, user) => {
    const room = rooms[String(p.rs || '').split(':')[0]];
    if (room) leave(room, user);
    return { status: 's', _ls: { c: user.stats.c } };
  },

  'rooms/player_move': (p, user) => {
    const room = rooms[p.rid];
    const sid = room && seatOf(room, user.uid);
    if (!sid || sid !== p.sid || !move(room, sid, p.e, p.c)) return { status: 'f', err: 'turn' };
    return { status: 's' };
  },

  'rooms/get_socket_address': (p) => (rooms[p.rmid] ? { status: 's', host: host() } : { status: 'f', err: 'nor' }),

  'user/callback_update_level': (p, user) => {
    const reply = { status: 's', _ls: user.stats };
    const levels = groups.LEVELS.items;
    const level = levels.find((l) => Number(l.name) === user.stats.l);
    if (level && user.stats.xp >= Number(level.C.xp) && levels.some((l) => Number(l.name) === user.stats.l + 1)) {
      user.stats.l += 1;
      const reward = 1000 * user.stats.l;
      user.stats.c += reward;
      Object.assign(reply, { _lvu: 1, _olu: { _dbup: { c: reward } } });
    }
    return reply;
  },
});

function socketLink(socket) {
  socket.on('join', (p) => {
    const [uid, token] = String(p && p.us || '').split(':');
    const [rmid, rmtk] = String(p && p.rs || '').split(':');
    const room = rooms[rmid];
    if (!users[uid] || users[uid].token !== token || !room || room.token !== rmtk) return;
    socket.uid = uid;
    socket.room = room;
    // The player's links told to close give way to the new one.
    for (const old of room.sockets) if (old.uid === uid && old.closing) room.sockets.delete(old);
    room.sockets.add(socket);
    console.log('socket join ' + rmid + ' ' + uid);
    const sid = seatOf(room, uid);
    if (sid && room.missed && room.game.turn === sid) {
      room.missed = false;
      socket.emit('room_update', { evc: room.evc, a: 'p', sid, opt: room.game.p[sid].opt });
    }
    if (sid) wake(room);
  });
  socket.on('leave', () => {
    if (socket.room) socket.room.sockets.delete(socket);
  });
  socket.on('disconnect', () => {
    const room = socket.room;
    // A link the server closed stays counted until the game links again.
    if (!room || socket.closing) return;
    room.sockets.delete(socket);
    // A player whose game closed during their turn checks or folds at once, as one with no link does.
    const sid = seatOf(room, socket.uid);
    if (sid && room.game.turn === sid && ![...room.sockets].some((other) => other.uid === socket.uid)) {
      later(room, NPC_DELAY, () => move(room, sid, highestBet(room) === room.game.bets[sid] ? 'ch' : 'fld'));
    }
  });
  if (SOCKET_CLOSE_AFTER > 0) {
    setTimeout(() => {
      console.log('socket close');
      socket.emit('close');
      socket.closing = true;
      setTimeout(() => socket.disconnect(true), 200);
    }, SOCKET_CLOSE_AFTER * 1000);
  }
}

// ---- social ----
let lastKey = 0;
const key = () => 'k' + (++lastKey);
const GIFT_CHIPS = 100;       // chips in a friend's daily gift
const MAX_REFERRALS = 10;     // players one code may refer

// The accounts whose walls are the release notes and the feedback wall.
for (const [uid, name] of [[gameConf('RELEASE_NOTES_UID'), 'Release Notes'], [gameConf('DEV_WALL_UID'), 'Feedback']]) {
  users[uid] = newUserRecord(uid, name);
}
users[gameConf('RELEASE_NOTES_UID')].wall.push({ k: key(), f: gameConf('RELEASE_NOTES_UID'), m: 'Build 0.0.19 plays against the server stand-in.', t: now() });

function newUserRecord(uid, name) {
  return {
    uid, token: crypto.randomBytes(8).toString('hex'), stats: { c: 0, l: 1, xp: 0, wc: 0, bw: 0 },
    info: { n: name, avh: '', av: '', pcd: '', _rfpcd: '', tj: now(), rtt: now(), tlgs: {} },
    achievements: [], offers: {}, settings: {}, accounts: {},
    friends: {}, invites: {}, wall: [], blocked: [], notifications: [], unread: 0, gifts: [], referrals: 0,
  };
}

// Tells a player about something (the notifications list and its badge).
function notify(uid, from, n) {
  const user = users[uid];
  if (!user) return;
  user.notifications.push({ f: from.uid, t: now(), n });
  user.unread++;
}

// The players a reply names, for the client's store (NPCs and unknown ids left out).
const lsui = (uids) => [...new Set(uids)].filter((uid) => users[uid]).map((uid) => shared(users[uid]));

// Another player as the viewer sees them: with the friend flag.
function profile(user, viewer) {
  const record = shared(user);
  record.info = Object.assign({}, user.info, { isf: viewer.friends[user.uid] ? 1 : 0 });
  if (user === viewer) record.offers = user.offers;
  return record;
}

const day = (offset) => new Date((now() + 86400 * Number(offset || 0)) * 1000).toISOString().slice(0, 10);
const leaders = {}; // "<day>:<table or all>" -> { uid: { wc_d, bw_d } }

function recordWin(room, uid, won) {
  for (const board of [day(0) + ':' + room.tbid, day(0) + ':all']) {
    leaders[board] = leaders[board] || {};
    const row = leaders[board][uid] = leaders[board][uid] || { uid, wc_d: 0, bw_d: 0 };
    row.wc_d += 1;
    row.bw_d = Math.max(row.bw_d, won);
  }
}

// The table's recent activity, as the chat panel shows it; each new item also goes out as a "ga" event.
function addGameAction(room, n) {
  const item = { f: '', t: now(), n };
  room.feed = (room.feed || []).concat([item]).slice(-20);
  broadcast(room, { a: 'ga', f: item });
}

const feeds = {
  profile_comments: (p, user) => {
    const owner = users[p.touid];
    return owner ? owner.wall : [];
  },
  notifications: (p, user) => {
    user.unread = 0;
    return user.notifications;
  },
  gifts: (p, user) => user.gifts,
  game_action: (p) => (rooms[p.touid] && rooms[p.touid].feed) || [],
};

Object.assign(api, {
  'feed/get_feeds': (p, user) => {
    const items = (feeds[p.type] || (() => []))(p, user);
    return { status: 's', [p.type]: items, _lsui: lsui(items.map((i) => i.f).concat(items.map((i) => i.n && i.n.u))) };
  },

  'feed/add_feed': (p, user) => {
    const owner = users[p.touid];
    if (!owner) return { status: 'f', err: 'inr' };
    if (owner.uid === gameConf('RELEASE_NOTES_UID') && user !== owner) return { status: 'f', err: 'devblk' };
    if (owner.blocked.includes(user.uid)) return { status: 'f', err: 'blk' };
    const item = { k: key(), f: user.uid, m: String(p.m || ''), t: now() };
    owner.wall.push(item);
    if (owner !== user) notify(owner.uid, user, { t: 'cmt' });
    return { status: 's', nfo: item, _lsui: lsui([user.uid]) };
  },

  'feed/delete_feed': (p, user) => {
    const owner = users[p.touid];
    const item = owner && owner.wall.find((i) => i.k === p.k);
    if (!item || (item.f !== user.uid && owner !== user)) return { status: 'f', err: 'inr' };
    owner.wall.splice(owner.wall.indexOf(item), 1);
    return { status: 's' };
  },

  'feed/block_user': (p, user) => {
    if (p.touid !== user.uid || !users[p.f]) return { status: 'f', err: 'inr' };
    if (!user.blocked.includes(p.f)) user.blocked.push(p.f);
    return { status: 's' };
  },

  'feed/get_blocked_list': (p, user) => ({ status: 's', blocked: user.blocked, _lsui: lsui(user.blocked) }),

  'feed/unblock_user': (p, user) => {
    user.blocked = user.blocked.filter((uid) => uid !== p.f);
    return { status: 's' };
  },

  'friend/get_friends': (p, user) => ({ status: 's', friends: Object.keys(user.friends), _lsui: lsui(Object.keys(user.friends)) }),

  'friend/get_invites': (p, user) => ({ status: 's', invites: Object.keys(user.invites), _lsui: lsui(Object.keys(user.invites)) }),

  'friend/get_count': (p, user) => ({
    status: 's', count: { f: Object.keys(user.friends).length, g: user.gifts.filter((g) => !g._c).length },
  }),

  'friend/send_invite': (p, user) => {
    const other = users[p.oid];
    if (!other || other === user) return { status: 'f', err: 'inr' };
    if (user.friends[other.uid]) return { status: 'f', err: 'isf' };
    if (other.invites[user.uid] || user.invites[other.uid]) return { status: 'f', err: 'ias' };
    other.invites[user.uid] = now();
    notify(other.uid, user, { t: 'fr' });
    return { status: 's' };
  },

  'friend/accept_invite': (p, user) => {
    const other = users[p.oid];
    if (!other) return { status: 'f', err: 'inr' };
    if (user.friends[other.uid]) return { status: 'f', err: 'isf' };
    if (!user.invites[other.uid]) return { status: 'f', err: 'noinv' };
    delete user.invites[other.uid];
    user.friends[other.uid] = other.friends[user.uid] = true;
    notify(other.uid, user, { t: 'fa' });
    return { status: 's', _lsui: lsui([other.uid]) };
  },

  'friend/delete_invite': (p, user) => {
    delete user.invites[p.oid];
    return { status: 's' };
  },

  'friend/delete_friend': (p, user) => {
    const other = users[p.oid];
    if (!other || !user.friends[other.uid]) return { status: 'f', err: 'nf' };
    delete user.friends[other.uid];
    delete other.friends[user.uid];
    return { status: 's' };
  },

  'gift/send_gift': (p, user) => {
    if (!user.friends[p.oid]) return { status: 'f', error: 'nf' };
    if (now() < (user.info.tlgs[p.oid] || 0) + Number(gameConf('FGRI'))) return { status: 'f', error: 'dl' };
    users[p.oid].gifts.push({ k: key(), f: user.uid, t: now(), _c: 0, dbup: { c: GIFT_CHIPS } });
    notify(p.oid, user, { t: 'fg' });
    user.info.tlgs[p.oid] = now();
    return { status: 's', _lui: { tlgs: user.info.tlgs } };
  },

  'gift/send_gift_to_all': (p, user) => {
    const sent = Object.keys(user.friends).filter((uid) => api['gift/send_gift']({ oid: uid }, user).status === 's');
    return { status: sent.length ? 's' : 'f', _lui: { tlgs: user.info.tlgs } };
  },

  'gift/open_gift': (p, user) => {
    const gift = user.gifts.find((g) => g.k === p.k);
    if (!gift || gift._c) return { status: 'f', err: 'inr' };
    gift._c = 1;
    user.stats.c += gift.dbup.c;
    return { status: 's', _ls: { c: user.stats.c } };
  },

  'gift/accept_gifts_from_all': (p, user) => {
    const opened = user.gifts.filter((g) => api['gift/open_gift']({ k: g.k }, user).status === 's');
    return { status: opened.length ? 's' : 'f', _ls: { c: user.stats.c } };
  },

  'user/search': (p, user) => {
    const wanted = String(p.n || '').toLowerCase();
    const found = Object.values(users).filter((u) => u !== user && u.info.n.toLowerCase().includes(wanted));
    return { status: 's', _lsui: found.map(shared) };
  },

  'user/get_profile_data': (p, user) => {
    const other = users[p.uid];
    return other ? { status: 's', _lpd: profile(other, user) } : { status: 'f', err: 'inr' };
  },

  'leaders/get_daily_leaders': (p) => {
    const stat = p.s === 'bw_d' ? 'bw_d' : 'wc_d';
    const rows = Object.values(leaders[day(p.d) + ':' + (p.tbid || 'all')] || {}).sort((a, b) => b[stat] - a[stat]);
    return { status: 's', leaders: rows, _lsui: lsui(rows.map((r) => r.uid)) };
  },

  'offers/refer_friend': (p, user) => {
    const code = String(p.pcd || '').trim();
    if (!code) return { status: 'f', err: 'inr' };
    const referrer = Object.values(users).find((u) => u.info.pcd === code);
    if (!referrer) return { status: 'f', err: 'inpcd' };
    if (referrer === user) return { status: 'f', err: 'ouid' };
    if (user.info._rfpcd) return { status: 'f', err: '_rfpcd' };
    if (referrer.referrals >= MAX_REFERRALS) return { status: 'f', err: 'RFMC' };
    user.info._rfpcd = code;
    referrer.referrals++;
    referrer.stats.c += Number(groups.PROMOTIONS.items.find((i) => i.name === 'REFER_FRIEND').OC.dbup.c);
    notify(referrer.uid, user, { t: 'pcd' });
    return { status: 's', _lui: { _rfpcd: code } };
  },

  'achievements/validate': (p, user) => {
    const granted = [];
    for (const list of groups.ACHIEVEMENTS_LIST.items) {
      for (const id of Object.keys(list.C.al)) {
        const achievement = items[id];
        if (user.achievements.includes(id) || user.stats[achievement.C.ac] < Number(achievement.C.cfm)) continue;
        user.achievements.push(id);
        for (const [stat, amount] of Object.entries(achievement.OR.dbup)) user.stats[stat] += Number(amount);
        granted.push(id);
      }
    }
    return { status: 's', _lna: granted, _ls: user.stats };
  },

  'rooms/send_message': (p, user) => {
    const room = rooms[p.rmid];
    if (!room || !seatOf(room, user.uid)) return { status: 'f', err: 'room' };
    addGameAction(room, { a: 'pc', u: user.uid, m: String(p.msg || '') });
    return { status: 's' };
  },

  'rooms/send_table_gift': (p, user) => {
    const room = rooms[p.rmid];
    const from = room && seatOf(room, user.uid);
    if (!from) return { status: 'f', error: 'room' };
    const gift = items[p.gid];
    if (!gift || !groups.TABLE_GIFTS.items.includes(gift)) return { status: 'f', error: 'gift' };
    const toids = String(p.uids || '').split(',').map((uid) => seatOf(room, uid)).filter((sid) => sid && sid !== from);
    const cost = -Number(gift.C.v) * Number(tableOf(room).C.gm) * toids.length;
    if (!toids.length) return { status: 'f', error: 'room' };
    if (cost > user.stats.c) return { status: 'f', error: 'chips' };
    user.stats.c -= cost;
    broadcast(room, { a: 'g', gid: gift.item_id, f: from, toids });
    return { status: 's', _ls: { c: user.stats.c } };
  },

  'rooms/invite_to_room': (p, user) => {
    const room = rooms[p.rmid];
    if (!room || !user.friends[p.uid]) return { status: 'f', err: 'inr' };
    notify(p.uid, user, { t: 'ri', rmid: room.id, tbid: room.tbid });
    return { status: 's' };
  },

  'stats/update_appstats': () => ({ status: 's' }),
});

// ---- chips, offers, settings, linked logins ----
Object.assign(api, {
  // The store's receipt names the chip pack; a pack is credited as the catalogue gives it (the receipt is not verified).
  'purchase/buy': (p, user) => {
    let receipt;
    try { receipt = JSON.parse(p.sd || ''); } catch (e) { return { status: 'f', err: 'sd' }; }
    const pack = groups.INAPP_PURCHASES.items.find((i) => i.C.prid === receipt.productId);
    if (!pack) return { status: 'f', err: 'prid' };
    user.stats.c += Number(pack.OB.dbup.c);
    return { status: 's', _ls: { c: user.stats.c } };
  },

  // Repeating offers wait their interval (rgi) from the last claim; the others are claimed once.
  'offers/claim': (p, user) => {
    const offer = items[p.ofid];
    if (!offer || !groups.OFFERS.items.concat(groups.FEEDBACK_REWARDS.items).includes(offer)) return { status: 'f', err: 'inr' };
    const last = user.offers[offer.item_id];
    if (offer.C.rgi ? now() < (last || 0) + Number(offer.C.rgi) : last !== undefined) return { status: 'f', err: 'clm' };
    if (offer.C.vt && now() > Number(offer.C.vt)) return { status: 'f', err: 'exp' };
    const chips = Number(offer.OC.dbup.c) * (offer.name === 'HOURLY_BONUS' ? user.stats.l : 1);
    user.stats.c += chips;
    user.offers[offer.item_id] = offer.C.rgi ? now() : 1;
    return { status: 's', _ofcl: { dbup: { c: chips } }, _lof: { [offer.item_id]: user.offers[offer.item_id] }, _ls: { c: user.stats.c } };
  },

  'settings/set': (p, user) => {
    user.settings[p.k] = p.v;
    return { status: 's' };
  },

  'user/rate_game': (p, user) => {
    user.info.rtt = now();
    return { status: 's', _lui: { rtt: user.info.rtt } };
  },

  'accounts/link': (p, user) => {
    const login = loginOf(p.otherUIDKey);
    const owner = users[logins[login]];
    if (owner && owner !== user) return { status: 'f', err: 'exists', oauid: owner.uid, _lsui: lsui([owner.uid]) };
    if (!owner) link(user, login);
    return { status: 's', _lacct: user.accounts };
  },

  // The login the player was made with (the primary one) can't be removed.
  'accounts/unlink': (p, user) => {
    const login = loginOf(p.otherUIDKey);
    if (!user.accounts[login]) return { status: 'f', err: 'nol' };
    if (login === user.primary) return { status: 'f', err: 'isp' };
    delete user.accounts[login];
    delete logins[login];
    return { status: 's', _lacct: user.accounts };
  },
});

// Endpoints answered before the caller has a token.
const unsigned = ['items/get', 'user/get'];

function callApi(endpoint, params) {
  const handler = api[endpoint];
  if (!handler) return { status: 'f', err: 'unknown' };
  let user = null;
  if (!unsigned.includes(endpoint)) {
    const [uid, token] = String(params._us || '').split(':');
    user = users[uid];
    if (!user || user.token !== token) return { status: 'f', err: 'auth' };
  }
  const reply = handler(params, user);
  if (user) reply._lat = { n: user.unread };
  return reply;
}

// ---- media ----
function media(file) {
  if (file === 'standin/bootstrap.json') {
    return { json: {
      conf: { android: { min_version_code: MIN_VERSION_CODE, current_version: '0.0.' + MIN_VERSION_CODE } },
      master_files: [{ name: 'items_json', url: 'standin/items.json' }],
      packed_media: [],
    } };
  }
  if (file === 'standin/items.json') return { json: catalogue };
  if (/\.(wav|mp3|ogg)$/.test(file)) return { type: 'audio/wav', body: blankWav };
  return { type: 'image/png', body: blankPng };
}

function send(res, status, type, body) {
  res.writeHead(status, { 'Content-Type': type });
  res.end(body);
}

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  let body = '';
  req.on('data', (chunk) => { body += chunk; });
  req.on('end', () => {
    if (!url.pathname.startsWith('/api/')) console.log(req.method + ' ' + url.pathname);
    if (url.pathname === '/boot/bootloader.json') {
      // The name changes with the minimum version, so a game that holds the older file downloads it again.
      return send(res, 200, 'application/json', JSON.stringify({ bootstrap_file: 'standin/bootstrap.json?v=' + MIN_VERSION_CODE }));
    }
    if (url.pathname.startsWith('/media/')) {
      const found = media(decodeURIComponent(url.pathname.slice(7)));
      return found.json ? send(res, 200, 'application/json', JSON.stringify(found.json)) : send(res, 200, found.type, found.body);
    }
    if (url.pathname.startsWith('/api/')) {
      const params = Object.assign({}, Object.fromEntries(url.searchParams), querystring.parse(body));
      let reply;
      try {
        reply = callApi(url.pathname.slice(5), params);
      } catch (e) {
        console.error(e);
        reply = { status: 'f', err: 'server' };
      }
      console.log(req.method + ' ' + url.pathname + (reply.status === 's' ? '' : ' -> ' + reply.status + ' ' + (reply.err || reply.error)));
      return send(res, 200, 'application/json', JSON.stringify(reply));
    }
    send(res, 404, 'text/plain', 'not found');
  });
});

io = new Server(server, { allowEIO3: true, cors: { origin: '*' } });
io.on('connection', socketLink);

server.listen(PORT, '127.0.0.1', () => console.log('listening on ' + PORT));
